/*
 * Formats log entries as XML text and delivers them to a log server, keeping any entry that can't
 * be sent as a file and resending it later. CombinedHandler drives the path: a formatted string
 * goes to WebHandler, and if that post fails, FileHandler writes it into the folder. After a post
 * that succeeds, LogReader lists the kept files in name order, and each one is posted and then
 * deleted. FileHandler and LogReader need the same folder for kept entries to be found again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Galnolio.MvvmCross.Logger
{
    public class XmlFormatter
    {
        public string Format(LogEntry entry)
        {
            var parameters = entry.Parameters;
            // Builds one Log element with the time in round-trip "o" format, the level, the
            // message and the parameters; ToString returns the XML as indented text.
            return new XElement("Log",
                new XElement("Time", entry.Time.ToString("o")),
                new XElement("Level", entry.Level),
                new XElement("Message", entry.Message),
                new XElement("AppId", parameters.AppId),
                new XElement("AppVersion", parameters.AppVersion),
                new XElement("DeviceId", parameters.DeviceId),
                new XElement("DeviceType", parameters.DeviceType),
                new XElement("LogLevel", parameters.LogLevel),
                new XElement("SessionId", parameters.SessionId),
                new XElement("System", parameters.System),
                new XElement("SystemVersion", parameters.SystemVersion)).ToString();
        }
    }

    /// <summary>
    /// Posts an entry to the log server; false when the server can't be reached or refuses it.
    /// </summary>
    public class WebHandler
    {
        /// <summary>
        /// One client is shared by every WebHandler, and the 15-second timeout makes a hung server
        /// count as a failed post.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly Uri uri;
        private readonly string contentType;

        public WebHandler(Uri uri, string contentType)
        {
            this.uri = uri;
            this.contentType = contentType;
        }

        public async Task<bool> Post(string content)
        {
            try
            {
                // Any non-success status gives false, and any exception, including a timeout, is
                // caught and also gives false, so callers only ever see a bool.
                using (var response = await client.PostAsync(uri, new StringContent(content, Encoding.UTF8, contentType)))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Keeps an entry as a file of its own in the folder, named so that files sort by time.
    /// </summary>
    public class FileHandler
    {
        private readonly string directory;

        public FileHandler(string directory)
        {
            this.directory = directory;
        }

        public void Write(string content)
        {
            Directory.CreateDirectory(directory);
            // The fixed-width UTC timestamp goes down to ticks, so ordinal order of the names is
            // time order, and the GUID keeps two entries written in the same tick from overwriting
            // each other.
            var name = string.Format("{0:yyyyMMddHHmmssfffffff}-{1:N}.log", DateTime.UtcNow, Guid.NewGuid());
            File.WriteAllText(Path.Combine(directory, name), content);
        }
    }

    public class LogReader
    {
        private readonly string directory;

        public LogReader(string directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// The kept entries, oldest first, by file.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Read()
        {
            // A missing folder means nothing has been kept yet, so the result is empty rather than
            // an exception.
            if (!Directory.Exists(directory))
                return Enumerable.Empty<KeyValuePair<string, string>>();
            // ToList reads every file before returning, so the caller can delete files while it
            // iterates over the result.
            return Directory.GetFiles(directory, "*.log").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new KeyValuePair<string, string>(f, File.ReadAllText(f))).ToList();
        }

        public void Remove(string file)
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Posts through the web handler; an entry that can't be posted is kept by the file handler,
    /// and after a post that gets through the kept entries are posted and removed.
    /// </summary>
    public class CombinedHandler
    {
        private readonly WebHandler webHandler;
        private readonly FileHandler fileHandler;
        private readonly LogReader logReader;

        public CombinedHandler(WebHandler webHandler, FileHandler fileHandler, LogReader logReader)
        {
            this.webHandler = webHandler;
            this.fileHandler = fileHandler;
            this.logReader = logReader;
        }

        public async Task Handle(string content)
        {
            // File errors from writing, reading or deleting are swallowed, so Handle never throws.
            try
            {
                // When the new entry fails to post it is kept, and the older kept entries aren't
                // retried, since the server has just failed.
                if (!await webHandler.Post(content))
                {
                    fileHandler.Write(content);
                    return;
                }
                foreach (var kept in logReader.Read())
                {
                    // A failed resend stops the loop and leaves that file and any later ones for
                    // the next successful Handle. A file is deleted only after its post succeeds,
                    // so a failure between the post and the delete can send that entry twice.
                    if (!await webHandler.Post(kept.Value))
                        return;
                    logReader.Remove(kept.Key);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

// Stand-in for Xamarin.Android's web view (Android.Webkit): LoadUrl fetches the page over the
// network with the cookies that CookieManager holds for its host and keeps those the server sets,
// calls the client's OnPageStarted, ShouldOverrideUrlLoading for a redirect and OnPageFinished,
// and keeps the history for CanGoBack/GoBack. The page's title, links and file inputs are read
// from its HTML so that the device can show and tap them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Device;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Nothing reads these settings; this stub never runs a page's scripts, while an Android
        /// WebView with JavaScriptEnabled set does.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            return false;
        }

        public abstract class FileChooserParams : Java.Lang.Object
        {
        }
    }

    public class WebView : ViewGroup
    {
        private static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
        private readonly List<string> history = new List<string>();
        private WebViewClient client = new WebViewClient();
        private WebChromeClient chromeClient = new WebChromeClient();
        private int generation;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Settings = new WebSettings();
        }

        public WebSettings Settings { get; private set; }
        public string Url { get; private set; }
        public string Title { get; private set; }
        internal List<KeyValuePair<string, string>> Links { get; private set; } = new List<KeyValuePair<string, string>>();
        internal int FileInputs { get; private set; }
        internal string Uploaded { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
        }

        public void LoadUrl(string url)
        {
            Load(url, true);
        }

        public void StopLoading()
        {
            generation++;
        }

        public bool CanGoBack()
        {
            return history.Count > 1;
        }

        public void GoBack()
        {
            if (!CanGoBack())
                return;
            history.RemoveAt(history.Count - 1);
            Load(history[history.Count - 1], false);
        }

        /// <summary>
        /// A tapped link goes through the client first, as a click in the page does.
        /// </summary>
        internal void Tap(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        internal void ChooseFile()
        {
            // The chooser gets null file-chooser parameters here, whereas Android always passes an
            // instance to OnShowFileChooser.
            chromeClient.OnShowFileChooser(this, new ValueCallback(this), null);
        }

        private async void Load(string url, bool addToHistory)
        {
            var current = ++generation;
            client.OnPageStarted(this, url, null);
            string html;
            try
            {
                while (true)
                {
                    if (current != generation)
                        return;
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    var cookie = CookieManager.Instance.GetCookie(url);
                    if (cookie != null)
                        request.Headers.Add("Cookie", cookie);
                    using (var response = await http.SendAsync(request))
                    {
                        IEnumerable<string> setCookies;
                        if (response.Headers.TryGetValues("Set-Cookie", out setCookies))
                            foreach (var setCookie in setCookies)
                                CookieManager.Instance.SetCookie(url, setCookie);
                        if (current != generation)
                            return;
                        if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                        {
                            url = new Uri(new Uri(url), response.Headers.Location).AbsoluteUri;
                            if (client.ShouldOverrideUrlLoading(this, url))
                                return;
                            continue;
                        }
                        html = await response.Content.ReadAsStringAsync();
                        break;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                html = "<title>Webpage not available</title>";
            }
            if (current != generation)
                return;
            Show(url, html);
            if (addToHistory)
                history.Add(url);
            client.OnPageFinished(this, url);
        }

        private void Show(string url, string html)
        {
            Url = url;
            var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : url;
            Links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<.*?>", "").Trim()),
                                                              new Uri(new Uri(url), WebUtility.HtmlDecode(m.Groups[1].Value)).AbsoluteUri))
                .ToList();
            FileInputs = Regex.Matches(html, "<input[^>]*type=\"file\"", RegexOptions.IgnoreCase).Count;
            Uploaded = null;
        }

        private class ValueCallback : Java.Lang.Object, IValueCallback
        {
            private readonly WebView view;

            public ValueCallback(WebView view)
            {
                this.view = view;
            }

            public void OnReceiveValue(object value)
            {
                var uris = value as Android.Net.Uri[];
                view.Uploaded = uris == null ? "nothing" : string.Join(", ", uris.Select(u => u.ToString()));
            }
        }
    }

    /// <summary>
    /// Cookies by host, as "name=value" pairs.
    /// </summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance
        {
            get { return Phone.Current.Cookies; }
        }

        private bool acceptCookie = true;

        public void SetAcceptCookie(bool accept)
        {
            acceptCookie = accept;
        }

        private static string HostOf(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Host.Length > 0)
                return uri.Host;
            return url.TrimStart('.').Split('/')[0];
        }

        /// <summary>
        /// Only the name=value part is stored, keyed by the exact host; Domain, Path, Secure and
        /// HttpOnly are ignored, so a cookie is never shared with subdomains, whereas Android's
        /// CookieManager applies these attributes.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            if (!acceptCookie)
                return;
            var pair = value.Split(';')[0].Split(new[] { '=' }, 2);
            lock (cookies)
            {
                Dictionary<string, string> host;
                if (!cookies.TryGetValue(HostOf(url), out host))
                    cookies[HostOf(url)] = host = new Dictionary<string, string>();
                // A cookie is removed only for an empty value, max-age=0 or an Expires year from
                // 1900 to 1999; other expiry dates are neither kept nor checked, while Android
                // drops a cookie once its date passes.
                if (pair.Length < 2 || pair[1].Trim().Length == 0 || Regex.IsMatch(value, "(?i)max-age=0|expires=.*19[0-9]{2}"))
                    host.Remove(pair[0].Trim());
                else
                    host[pair[0].Trim()] = pair[1].Trim();
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
            {
                Dictionary<string, string> host;
                if (!cookies.TryGetValue(HostOf(url), out host) || host.Count == 0)
                    return null;
                return string.Join("; ", host.Select(c => c.Key + "=" + c.Value));
            }
        }
    }

    /// <summary>
    /// Answers from the system's mime.types table.
    /// </summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        private static readonly Lazy<Dictionary<string, string>> types = new Lazy<Dictionary<string, string>>(() =>
        {
            var map = new Dictionary<string, string>();
            // With no /etc/mime.types on the host the map stays empty and every lookup gives null,
            // unlike Android, whose MimeTypeMap has its own table.
            foreach (var line in File.Exists("/etc/mime.types") ? File.ReadAllLines("/etc/mime.types") : new string[0])
            {
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1 && !parts[0].StartsWith("#"))
                    foreach (var extension in parts.Skip(1))
                        map[extension] = parts[0];
            }
            return map;
        });

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// This lowercases the extension and accepts any file name, while Android returns the
        /// extension as written and gives an empty string when the name holds characters other than
        /// letters, digits and _ . - ( ) %.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var name = url.Split('?', '#')[0].Split('/').Last();
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1).ToLowerInvariant();
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return types.Value.TryGetValue(extension, out type) ? type : null;
        }
    }

    public static class URLUtil
    {
        public static bool IsNetworkUrl(string url)
        {
            return url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                                   || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }
    }
}

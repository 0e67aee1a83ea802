/*
 * Exercises the shared library parts apart from the app. The tests cover TabsObject's id path, the
 * view-model show and close calls, the translate plugin's lookup, the SQLite connection factory
 * and the logger's send-or-keep behaviour. The navigation tests and the plugin tests both reset
 * the MvvmCross IoC container before use and register their own singletons, so each test starts
 * with empty state. The logger test puts a real HTTP listener on a loopback port, then checks
 * which entries arrive, in what order, and that the log folder is emptied afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Galnolio.DataAccess.Droid;
using Galnolio.MvvmCross.Core;
using Galnolio.MvvmCross.Logger;
using Galnolio.MvvmCross.TranslatePlugin;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using Xunit;

namespace TellaVan.Tests
{
    public class TabsObjectTests
    {
        [Fact]
        public void CombinedPathPopsFromTheLeftUntilEmpty()
        {
            // The ids are joined with "_" into TabId and popped from the left. IsCombinedTabs
            // holds only while more than one id is left: after popping 2 and 5 only 7 remains, so
            // it is false, and once 7 is popped PopId gives null.
            var tabs = new TabsObject(2, 5, 7);
            Assert.Equal("2_5_7", tabs.TabId);
            Assert.True(tabs.IsCombinedTabs());
            Assert.Equal(new List<int> { 2, 5, 7 }, tabs.IDs);
            Assert.Equal(2, tabs.PopId());
            Assert.Equal(5, tabs.PopId());
            Assert.False(tabs.IsCombinedTabs());
            Assert.Equal(7, tabs.PopId());
            Assert.Null(tabs.PopId());
        }

        [Fact]
        public void EmptyPathHasNoIds()
        {
            var tabs = new TabsObject();
            Assert.Equal("", tabs.TabId);
            Assert.False(tabs.IsCombinedTabs());
            // An empty path does not yield an empty list: reading IDs throws FormatException.
            Assert.Throws<FormatException>(() => tabs.IDs);
        }
    }

    public class NavigationTests
    {
        /// <summary>
        /// Records every call in order. It runs main-thread actions at once, so their effects are
        /// visible right after the call under test.
        /// </summary>
        private class Dispatcher : IMvxViewDispatcher
        {
            public List<object> Sent = new List<object>();
            public bool RequestMainThreadAction(Action action) { Sent.Add(action); action(); return true; }
            public bool ShowViewModel(MvxViewModelRequest request) { Sent.Add(request); return true; }
            public bool ChangePresentation(MvxPresentationHint hint) { Sent.Add(hint); return true; }
        }

        private class Screen : BaseViewModel
        {
            public void ShowModal() { GalnolioShowViewModel<Screen>(new { Id = 4 }, new { Mode = "x" }, new[] { 2, 5 }, null, true, true); }
            public void Show() { GalnolioShowViewModel(typeof(Screen)); }
            public void CloseTo() { Close<Screen>(typeof(BaseViewModel), true); }
            public void CloseTabs() { Close(typeof(Screen), 1, 3); }
            public void OnMain(Action action) { RunOnMainThread(action); }
        }

        private readonly Dispatcher dispatcher = new Dispatcher();

        /// <summary>
        /// xUnit builds a new instance per test, and re-initializing the container here gives each
        /// test its own dispatcher, registered both as view dispatcher and as main-thread
        /// dispatcher.
        /// </summary>
        public NavigationTests()
        {
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>(dispatcher);
        }

        [Fact]
        public void ShowPutsFlagsAndTabPathInThePresentationBundle()
        {
            // ShowModal passes Id 4 as a parameter, Mode "x" as a presentation value, ids 2 and 5,
            // and two true flags. The flags come out under keys "1" and "2", and the ids become
            // the tab path "2_5" under key "3"; all values arrive as strings.
            new Screen().ShowModal();
            var request = (MvxViewModelRequest)dispatcher.Sent.Single();
            Assert.Equal(typeof(Screen), request.ViewModelType);
            Assert.Equal("4", request.ParameterValues["Id"]);
            Assert.Equal("x", request.PresentationValues["Mode"]);
            Assert.Equal("True", request.PresentationValues["1"]);
            Assert.Equal("True", request.PresentationValues["2"]);
            Assert.Equal("2_5", request.PresentationValues["3"]);
        }

        [Fact]
        public void ShowWithoutIdsAddsNoTabFlag()
        {
            new Screen().Show();
            var values = ((MvxViewModelRequest)dispatcher.Sent.Single()).PresentationValues;
            // With no ids, key "3" is left out entirely and the flags default to "False".
            Assert.Equal(new[] { "1", "2" }, values.Keys.OrderBy(k => k));
            Assert.Equal("False", values["1"]);
        }

        [Fact]
        public void CloseSendsBackHintsAndMainThreadGoesThroughTheDispatcher()
        {
            var screen = new Screen();
            // Close<Screen>(typeof(BaseViewModel), true) gives a hint that closes Screen back to
            // BaseViewModel like a modal, with no tabs. Close(typeof(Screen), 1, 3) gives tab path
            // "1_3" and LikeModal false. The main-thread action is the third item sent.
            screen.CloseTo();
            screen.CloseTabs();
            var ran = false;
            screen.OnMain(() => ran = true);

            var back = (BackToViewModelHint)dispatcher.Sent[0];
            Assert.Equal(typeof(Screen), back.ViewModelToClose);
            Assert.Equal(typeof(BaseViewModel), back.ToViewModel);
            Assert.True(back.LikeModal);
            Assert.Null(back.TabsObject);
            var tabs = (BackToViewModelHint)dispatcher.Sent[1];
            Assert.Equal("1_3", tabs.TabsObject.TabId);
            Assert.False(tabs.LikeModal);
            Assert.IsAssignableFrom<Action>(dispatcher.Sent[2]);
            Assert.True(ran);
        }
    }

    public class TranslatePluginTests
    {
        /// <summary>
        /// The order matters: a fresh container, then the file plugin the translator reads
        /// path-based tables through, then the configuration, which must be set before
        /// EnsureLoaded, and only then Resolve.
        /// </summary>
        private static ITranslatePlugin Load(TranslatePluginConfiguration configuration)
        {
            MvxSimpleIoCContainer.Initialize();
            new MvvmCross.Plugins.File.PluginLoader().EnsureLoaded();
            TranslatePluginLoader.Instance.Configure(configuration);
            TranslatePluginLoader.Instance.EnsureLoaded();
            return Mvx.Resolve<ITranslatePlugin>();
        }

        [Fact]
        public void EmbeddedTablesFallBackToTheDefaultLanguage()
        {
            // Naming the test assembly selects its embedded tables. A missing key gives "" when
            // called without arguments but gives the key itself when arguments are passed. For
            // "sv" CurrentLanguage changes, yet "hello" is still answered from the default English
            // table.
            var plugin = Load(new TranslatePluginConfiguration { DefaultNamespace = typeof(TranslatePluginTests).Assembly.GetName() });
            Assert.Equal("en", plugin.CurrentLanguage);
            Assert.Equal("Welcome, Ann!", plugin.GetText("welcome", "Ann"));
            Assert.Equal("", plugin.GetText("missing"));
            Assert.Equal("missing", plugin.GetText("missing", 1));

            plugin.ChangeLanguage("fi");
            Assert.Equal("Moi", plugin.GetText("hello"));
            plugin.ChangeLanguage("sv");
            Assert.Equal("sv", plugin.CurrentLanguage);
            Assert.Equal("Hello", plugin.GetText("hello"));
        }

        [Fact]
        public void FileTablesAreReadThroughTheFileStoreWithoutFallback()
        {
            // The table is read from texts/Translate/string-{language}.json under the new data
            // folder, here string-hr.json because DefaultLanguage is "hr".
            var folder = DataFolder.New();
            Directory.CreateDirectory(Path.Combine(folder, "texts", "Translate"));
            File.WriteAllText(Path.Combine(folder, "texts", "Translate", "string-hr.json"), "{\"hello\":\"Bok\"}");

            var plugin = Load(new TranslatePluginConfiguration { Path = "texts", DefaultLanguage = "hr" });
            Assert.Equal("Bok", plugin.GetText("hello"));
            plugin.ChangeLanguage("en");
            // With a path-based table there is no fallback: "en" has no file, so even a known key
            // gives "".
            Assert.Equal("", plugin.GetText("hello"));
        }
    }

    public class DroidDatabaseTests
    {
        private class Note
        {
            public string Text { get; set; }
        }

        [Fact]
        public void NamedDatabaseIsAFileInTheDataFolder()
        {
            var folder = DataFolder.New();
            // The name "notes" becomes notes.sqlite in the data folder. A second, separate
            // connection reads the row back, so the data outlives the first connection.
            using (var connection = new DroidDatabase().GetConnection("notes"))
            {
                connection.CreateTable<Note>();
                connection.Insert(new Note { Text = "kept" });
            }
            Assert.True(File.Exists(Path.Combine(folder, "notes.sqlite")));
            using (var connection = new DroidDatabase().GetConnection("notes"))
                Assert.Equal("kept", connection.Table<Note>().Single().Text);
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void EntriesGoAsXmlAndWaitInTheFolderWhileTheServerIsDown()
        {
            var folder = Path.Combine(DataFolder.New(), "Logs");
            var port = FreePort();
            // Nothing listens on the free port yet, so the first entry cannot be delivered.
            var uri = new Uri(string.Format("http://127.0.0.1:{0}/api/webapi/postlog/", port));
            var parameters = new RequiredLogParameters { AppId = "App", DeviceId = "dev1", SessionId = Logger.NewSessionId(), LogLevel = LogLevel.Release };
            // The combined handler posts each entry, keeps it as a file in the folder when posting
            // fails, and the reader sends kept files again later, which is what the assertions
            // below check.
            Logger.SessionStart(parameters, new XmlFormatter(),
                new CombinedHandler(new WebHandler(uri, "application/xml"), new FileHandler(folder), new LogReader(folder)));

            Logger.Instance.Warning("while down");
            // The warning sent while no server listens must end up as exactly one file in the
            // folder.
            Until.True(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1);

            var received = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(uri.ToString());
                listener.Start();
                // This error reaches the new listener first; the kept warning is resent after it,
                // hence the expected order "back up", "while down".
                Logger.Instance.Error("back up");
                while (received.Count < 2)
                {
                    var context = listener.GetContextAsync();
                    Assert.True(context.Wait(TimeSpan.FromSeconds(20)));
                    Assert.Equal("application/xml; charset=utf-8", context.Result.Request.ContentType);
                    received.Add(new StreamReader(context.Result.Request.InputStream).ReadToEnd());
                    // Closing the response answers the post so the logger treats it as delivered.
                    context.Result.Response.Close();
                }
            }

            var logs = received.Select(XElement.Parse).ToList();
            Assert.Equal(new[] { "back up", "while down" }, logs.Select(l => (string)l.Element("Message")));
            Assert.Equal(new[] { "Error", "Warning" }, logs.Select(l => (string)l.Element("Level")));
            Assert.All(logs, l => Assert.Equal(parameters.SessionId, (string)l.Element("SessionId")));
            Assert.Equal("dev1", (string)logs[0].Element("DeviceId"));
            // Once both are delivered, the kept file must be gone from the folder.
            Until.True(() => Directory.GetFiles(folder).Length == 0);
        }

        /// <summary>
        /// Port 0 lets the system pick a free loopback port; the socket is stopped right away so
        /// HttpListener can bind that number later.
        /// </summary>
        private static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}

// The device: plays Android's part for the app and no more. It boots the app from its assembly as
// Android does from the manifest, runs one UI thread with a message loop, keeps the activity stack,
// inflates layouts, answers for the other apps on the phone (browser, store, PDF reader, file
// picker), permissions and push messages, and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Messaging;
using MvvmCross.Droid.Platform;

namespace Android.Device
{
    public class Phone
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private readonly Looper ui = new Looper();
        private readonly XElement manifest;
        private readonly Dictionary<string, string> strings;
        private readonly Dictionary<string, string> contentFiles = new Dictionary<string, string>();
        private bool setupDone;
        private Tuple<Activity, string[], int> permissionRequest;
        private Tuple<Activity, int> picker;

        private Phone(Assembly app, string dataFolder)
        {
            App = app;
            AppFolder = Path.GetDirectoryName(app.Location);
            DataFolder = Directory.CreateDirectory(dataFolder).FullName;
            manifest = XElement.Load(Path.Combine(AppFolder, "Properties", "AndroidManifest.xml"));
            strings = XElement.Load(Path.Combine(AppFolder, "Resources", "values", "strings.xml")).Elements("string")
                .ToDictionary(s => (string)s.Attribute("name"), s => s.Value);
        }

        public static Phone Current { get; private set; }

        public Assembly App { get; private set; }
        public string AppFolder { get; private set; }
        public string DataFolder { get; private set; }
        /// <summary>
        /// Language and model are fixed values of this stub, whatever the host's settings are.
        /// </summary>
        public string Language { get; } = "en";
        public string Model { get; } = "Pixel 3";
        public Exception Crash { get; private set; }
        public readonly List<Activity> Activities = new List<Activity>();
        public readonly List<string> Toasts = new List<string>();
        public readonly List<string> Sent = new List<string>();
        public readonly CookieManager Cookies = new CookieManager();
        public readonly NotificationManager NotificationManager = new NotificationManager();

        public Activity Top
        {
            get { lock (Activities) return Activities.LastOrDefault(); }
        }

        public string ExternalStorage
        {
            get { return Path.Combine(DataFolder, "external"); }
        }

        public string PackageName
        {
            get { return (string)manifest.Attribute("package"); }
        }

        public string VersionName
        {
            get { return (string)manifest.Attribute(android + "versionName"); }
        }

        public int VersionCode
        {
            get { return (int)manifest.Attribute(android + "versionCode"); }
        }

        public string AndroidId
        {
            get { return Kept("android_id", () => Guid.NewGuid().ToString("N").Substring(0, 16)); }
        }

        /// <summary>
        /// A new start of the app, as a new process: the [Application] class, then the launcher
        /// activity with the extras given (those of an opened notification). The data folder stays.
        /// </summary>
        public static Phone Boot(Assembly app, string dataFolder, IDictionary<string, string> extras = null)
        {
            // Only the old phone's UI loop is stopped. Work the old app left on other threads
            // keeps running, unlike Android, where the process would end.
            Current?.Quit();
            var phone = Current = new Phone(app, dataFolder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", phone.DataFolder);
            phone.ui.Post(() =>
            {
                var application = (Application)Activator.CreateInstance(app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute))),
                                                                        IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
                var intent = new Intent(application, app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
                foreach (var extra in extras ?? new Dictionary<string, string>())
                    intent.PutExtra(extra.Key, extra.Value);
                phone.StartActivity(intent, null, -1);
            });
            phone.WaitIdle();
            return phone;
        }

        public void Quit()
        {
            ui.Stop();
        }

        /// <summary>
        /// Waits until the UI thread has nothing queued and the app's pending async work is done.
        /// </summary>
        public void WaitIdle(int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            for (var quiet = 0; quiet < 3; quiet = ui.Idle ? quiet + 1 : 0)
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The phone is still busy");
                Thread.Sleep(20);
            }
        }

        public void RunOnUiThread(Action action)
        {
            if (ui.IsCurrent)
                action();
            else
                ui.Post(action);
        }

        internal void RunSetup(Context applicationContext)
        {
            if (setupDone)
                return;
            setupDone = true;
            var setup = App.GetTypes().Single(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            ((MvxAndroidSetup)Activator.CreateInstance(setup, applicationContext)).Initialize();
        }

        // Activities

        internal void StartActivity(Intent intent, Activity from, int requestCode)
        {
            if (intent.Component == null)
            {
                var app = AppFor(intent);
                if (app == null)
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                // Other apps never run here. The picker only records who asked, and every other
                // target is only listed in Sent, so no result ever comes back except through Pick.
                if (app == "picker")
                    picker = Tuple.Create(from, requestCode);
                else
                    Sent.Add(app + ": " + intent);
                return;
            }
            ui.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                var previous = Top;
                if (previous != null)
                {
                    previous.PerformPause();
                    if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                        lock (Activities) Activities.Remove(previous);
                }
                lock (Activities) Activities.Add(activity);
                activity.PerformCreate();
                if (Top == activity)
                    activity.PerformResume();
            });
        }

        internal void Finish(Activity activity)
        {
            ui.Post(() =>
            {
                var wasTop = Top == activity;
                lock (Activities)
                {
                    if (!Activities.Remove(activity))
                        return;
                }
                if (wasTop)
                {
                    activity.PerformPause();
                    Top?.PerformResume();
                }
            });
        }

        /// <summary>
        /// The other app that takes the intent: the browser, the store, the PDF reader or the file
        /// picker; there is no office suite.
        /// </summary>
        internal string AppFor(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser || intent.Action == Intent.ActionGetContent)
                return "picker";
            // Only these actions and types find an app here. Any other intent gets null, and
            // StartActivity then throws ActivityNotFoundException, as Android does when nothing
            // handles an intent.
            if (intent.Action != Intent.ActionView)
                return null;
            if (intent.Type == "application/pdf")
                return "reader";
            if (intent.Type == null && URLUtil.IsNetworkUrl(intent.Data?.ToString()))
                return "browser";
            if (intent.Type == null && intent.Data?.Scheme == "market")
                return "store";
            return null;
        }

        // Permissions, picker, dialogs

        internal bool IsGranted(string permission)
        {
            return File.Exists(Path.Combine(DataFolder, "permissions")) && File.ReadAllLines(Path.Combine(DataFolder, "permissions")).Contains(permission);
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Only one request is held: a second one before Answer replaces the first, whose
            // activity never gets a result.
            permissionRequest = Tuple.Create(activity, permissions, requestCode);
        }

        public void Answer(bool allow)
        {
            var request = permissionRequest ?? throw new InvalidOperationException("No permission request is shown");
            permissionRequest = null;
            // Allow grants, and deny refuses, every permission of the request together, where
            // Android asks about each one on its own.
            if (allow)
                File.AppendAllLines(Path.Combine(DataFolder, "permissions"), request.Item2);
            var results = request.Item2.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray();
            ui.Post(() => request.Item1.OnRequestPermissionsResult(request.Item3, request.Item2, results));
            WaitIdle();
        }

        /// <summary>
        /// The picker answers with the named file, or cancels when none is named.
        /// </summary>
        public void Pick(string file)
        {
            var request = picker ?? throw new InvalidOperationException("No picker is open");
            picker = null;
            var data = file == null ? null : new Intent(Intent.ActionGetContent, Android.Net.Uri.Parse(new Uri(Path.GetFullPath(file)).AbsoluteUri));
            ui.Post(() => request.Item1.PerformActivityResult(request.Item2, file == null ? Result.Canceled : Result.Ok, data));
            WaitIdle();
        }

        public void Press(string button)
        {
            Run(() =>
            {
                var dialog = Top.Dialogs.LastOrDefault(d => d.Buttons.Any(b => b.Key == button))
                    ?? throw new InvalidOperationException("No dialog has the button " + button);
                dialog.Dismiss();
                dialog.Buttons.First(b => b.Key == button).Value?.Invoke(dialog, new DialogClickEventArgs());
            });
        }

        // Views

        public T Find<T>(string id) where T : View
        {
            return Top?.ContentView?.All().OfType<T>().FirstOrDefault(v => v.IdName == id)
                ?? throw new InvalidOperationException("No view " + id + " on the screen");
        }

        public void Type(string id, string text)
        {
            Run(() => Find<TextView>(id).Text = text);
        }

        public void Click(string id)
        {
            Run(() => Find<View>(id).PerformClick());
        }

        /// <summary>
        /// Taps the web view's item n (from 1): its links, then its file inputs.
        /// </summary>
        public void Tap(int n)
        {
            Run(() =>
            {
                var web = Find<WebView>("webView");
                if (n <= web.Links.Count)
                    web.Tap(web.Links[n - 1].Value);
                else
                    web.ChooseFile();
            });
        }

        public void Run(Action action)
        {
            ui.Post(action);
            WaitIdle();
        }

        // Push messages

        public void Push(IDictionary<string, string> data)
        {
            var service = App.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            Task.Run(() => ((FirebaseMessagingService)Activator.CreateInstance(service)).OnMessageReceived(new RemoteMessage(data))).Wait();
            WaitIdle();
        }

        // Resources

        private Type Resource(string kind)
        {
            return App.GetTypes().Single(t => t.Name == "Resource" && t.DeclaringType == null).GetNestedType(kind);
        }

        internal int ResourceId(string kind, string name)
        {
            return (int)Resource(kind).GetField(name).GetValue(null);
        }

        internal string ResourceName(string kind, int id)
        {
            return Resource(kind).GetFields().First(f => f.IsLiteral && (int)f.GetValue(null) == id).Name;
        }

        internal string GetString(int id)
        {
            return strings[ResourceName("String", id)];
        }

        private string Value(string value)
        {
            // Only @string/ references are resolved; any other resource reference stays as literal
            // text.
            return value != null && value.StartsWith("@string/") ? strings[value.Substring(8)] : value;
        }

        /// <summary>
        /// Views by tag name (custom views by full class name), ids through the app's Resource.Id.
        /// </summary>
        internal View Inflate(Context context, int layoutId)
        {
            var file = Path.Combine(AppFolder, "Resources", "layout", ResourceName("Layout", layoutId) + ".axml");
            return Inflate(context, XElement.Load(file));
        }

        private View Inflate(Context context, XElement element)
        {
            var name = element.Name.LocalName;
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
            // Only id, visibility, MvxBind, text, hint and inputType are applied below. Every
            // other layout attribute reaches the view only through its attribute set.
            var attributes = new AttributeSet(element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
            var view = (View)Activator.CreateInstance(type, context, attributes);
            var id = attributes.GetAttributeValue("id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = ResourceId("Id", view.IdName);
            }
            // Only "invisible" hides a view here; "gone", which hides it on Android, leaves it
            // visible.
            view.Visibility = attributes.GetAttributeValue("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            view.Bindings = attributes.GetAttributeValue("MvxBind");
            var text = view as TextView;
            if (text != null)
            {
                text.Text = Value(attributes.GetAttributeValue("text"));
                text.Hint = Value(attributes.GetAttributeValue("hint"));
                text.IsPassword = attributes.GetAttributeValue("inputType") == "textPassword";
            }
            view.Children.AddRange(element.Elements().Select(e => Inflate(context, e)));
            return view;
        }

        private class AttributeSet : IAttributeSet
        {
            private readonly Dictionary<string, string> values;

            public AttributeSet(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public string GetAttributeValue(string name)
            {
                string value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }

        // Files

        /// <summary>
        /// The content URI of a file under a root of the provider paths that the manifest's
        /// provider with this authority names.
        /// </summary>
        internal Android.Net.Uri ContentUri(string authority, string path)
        {
            var provider = manifest.Descendants("provider").Single(p => (string)p.Attribute(android + "authorities") == authority);
            var paths = ((string)provider.Element("meta-data").Attribute(android + "resource")).Substring("@xml/".Length);
            // Only external-path roots are searched, unlike the support library's FileProvider,
            // which also takes files-path, cache-path and other roots.
            foreach (var root in XElement.Load(Path.Combine(AppFolder, "Resources", "xml", paths + ".xml")).Elements("external-path"))
            {
                var folder = Path.GetFullPath(Path.Combine(ExternalStorage, (string)root.Attribute("path"))).TrimEnd('/') + "/";
                if (path.StartsWith(folder, StringComparison.Ordinal))
                {
                    var uri = "content://" + authority + "/" + (string)root.Attribute("name") + "/" + Uri.EscapeDataString(path.Substring(folder.Length));
                    contentFiles[uri] = path;
                    return Android.Net.Uri.Parse(uri);
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }

        internal string PathOf(Android.Net.Uri uri)
        {
            string path;
            // A URI that ContentUri did not issue is read as a file URI and mapped to its local
            // path.
            return contentFiles.TryGetValue(uri.ToString(), out path) ? path : new Uri(uri.ToString()).LocalPath;
        }

        /// <summary>
        /// A value of the install, made once and kept in the data folder until its file is deleted.
        /// </summary>
        internal string Kept(string name, Func<string> make)
        {
            var file = Path.Combine(DataFolder, name);
            lock (this)
            {
                if (!File.Exists(file))
                    File.WriteAllText(file, make());
                return File.ReadAllText(file);
            }
        }

        // Screen

        public string Screen()
        {
            var screen = new StringBuilder();
            Run(() =>
            {
                var top = Top;
                screen.AppendLine("== " + (top == null ? "home screen" : top.GetType().Name) + " ==");
                foreach (var view in top?.ContentView?.All().Where(v => v.IdName != null) ?? Enumerable.Empty<View>())
                {
                    var text = view as TextView;
                    var web = view as WebView;
                    screen.Append("  " + view.IdName + (view.Visibility == ViewStates.Visible ? "" : " (hidden)") + (view.IsFocused ? " (focused)" : ""));
                    if (text != null)
                        screen.Append(": " + (text.IsPassword ? new string('*', text.Text.Length) : text.Text));
                    if (web != null)
                    {
                        screen.Append(": " + web.Url + " \"" + web.Title + "\"");
                        for (var i = 0; i < web.Links.Count; i++)
                            screen.Append("\n    [" + (i + 1) + "] " + web.Links[i].Key + " -> " + web.Links[i].Value);
                        for (var i = 0; i < web.FileInputs; i++)
                            screen.Append("\n    [" + (web.Links.Count + i + 1) + "] file input" + (web.Uploaded == null ? "" : ", received: " + web.Uploaded));
                    }
                    screen.AppendLine();
                }
                foreach (var dialog in top?.Dialogs ?? new List<Dialog>())
                    screen.AppendLine(dialog is ProgressDialog ? "  (progress)" : "  dialog: " + dialog.TitleText + " / " + dialog.MessageText
                                                                   + string.Concat(dialog.Buttons.Select(b => " [" + b.Key + "]")));
                foreach (var toast in Toasts)
                    screen.AppendLine("  toast: " + toast);
                foreach (var sent in Sent)
                    screen.AppendLine("  sent to " + sent);
                // Toasts and sent intents are cleared once printed, so each shows on one screen
                // only, where Android keeps a toast up for a set time.
                Toasts.Clear();
                Sent.Clear();
                if (permissionRequest != null)
                    screen.AppendLine("  permission request: " + string.Join(", ", permissionRequest.Item2) + " (allow / deny)");
                if (picker != null)
                    screen.AppendLine("  file picker (pick FILE / cancel)");
                if (Crash != null)
                    screen.AppendLine("  CRASH: " + Crash);
            });
            return screen.ToString();
        }

        /// <summary>
        /// One typed command: type ID TEXT, click ID, tap N, press BUTTON, allow, deny, pick FILE,
        /// cancel, push TITLE|BODY|URL.
        /// </summary>
        public void Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "type": var typed = rest.Split(new[] { ' ' }, 2); Type(typed[0], typed.Length > 1 ? typed[1] : ""); break;
                case "click": Click(rest); break;
                case "tap": Tap(int.Parse(rest)); break;
                case "press": Press(rest); break;
                case "allow": Answer(true); break;
                case "deny": Answer(false); break;
                case "pick": Pick(rest); break;
                case "cancel": Pick(null); break;
                case "push":
                    var parts = rest.Split('|');
                    Push(new Dictionary<string, string> { { "title", parts[0] }, { "body", parts.ElementAtOrDefault(1) }, { "url", parts.ElementAtOrDefault(2) } });
                    break;
                default: throw new ArgumentException("Unknown command " + words[0]);
            }
        }

        /// <summary>
        /// The UI thread: a message loop with its SynchronizationContext, which also counts the
        /// app's async void work that was begun on it.
        /// </summary>
        private class Looper : SynchronizationContext
        {
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            private readonly Thread thread;
            private int pending;

            public Looper()
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }

            public bool IsCurrent
            {
                get { return Thread.CurrentThread == thread; }
            }

            public bool Idle
            {
                get { return queue.Count == 0 && Volatile.Read(ref pending) == 0; }
            }

            public void Post(Action action)
            {
                Interlocked.Increment(ref pending);
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                    // The app was quit: work that it had left running has no UI thread to return to.
                }
            }

            public void Stop()
            {
                queue.CompleteAdding();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Post(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pending);
            }

            private void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // An exception on the UI thread does not end the app here as it would on
                        // Android. Only the first is kept in Crash, and the loop goes on with the
                        // next message.
                        Phone.Current.Crash = Phone.Current.Crash ?? e;
                    }
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }
}

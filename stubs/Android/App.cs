// Stand-in for Xamarin.Android's application model (Android.App, Android.Content,
// Android.Content.PM, Android.Manifest) and the support library's FileProvider: contexts,
// activities and their lifecycle, intents, preferences, dialogs, toasts, notification channels
// and permissions, all carried out by the device (Android.Device.Phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; private set; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
        }

        public Context ApplicationContext
        {
            get { return Android.App.Application.Context; }
        }

        public string PackageName
        {
            get { return Phone.Current.PackageName; }
        }

        public PackageManager PackageManager
        {
            get { return new PackageManager(); }
        }

        public ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public Res.AssetManager Assets
        {
            get { return new Res.AssetManager(); }
        }

        public string GetString(int resId)
        {
            return Phone.Current.GetString(resId);
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(Phone.Current.DataFolder, "shared_prefs", name + ".json"));
        }

        /// <summary>
        /// Only the notification and input-method services are known here; any other name gives
        /// null, unlike Android, which serves many more.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == NotificationService)
                return Phone.Current.NotificationManager;
            if (name == InputMethodService)
                return new Views.InputMethods.InputMethodManager();
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Phone.Current.StartActivity(intent, this as Android.App.Activity, -1);
        }

        /// <summary>
        /// defStyleAttr and defStyleRes are ignored here, so only values written in the attribute
        /// set reach the TypedArray, unlike Android, which falls back to styles and the theme.
        /// </summary>
        public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            return new Res.TypedArray(attrs.Select(id => set.GetAttributeValue(Phone.Current.ResourceName("Attribute", id))).ToArray());
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(Phone.Current.PathOf(uri));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        private Bundle extras;

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public Bundle Extras { get { return extras; } }
        internal Type Component { get; private set; }
        internal object Request { get; set; }

        /// <summary>
        /// The flags are dropped in this stub, unlike Android, which stores them on the intent.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>
        /// The category is dropped here; on Android it is kept and takes part in resolving the
        /// intent.
        /// </summary>
        public Intent AddCategory(string category)
        {
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (extras = extras ?? new Bundle()).PutString(name, value);
            return this;
        }

        public ComponentName ResolveActivity(PackageManager pm)
        {
            var app = Phone.Current.AppFor(this);
            return app == null ? null : new ComponentName(app);
        }

        /// <summary>
        /// The target and title are dropped here, unlike Android, which puts the target inside the
        /// chooser intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser);
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { Action, Data?.ToString(), Type }.Where(s => s != null));
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    /// <summary>
    /// A preferences file of the data folder; an editor's changes are written on Commit.
    /// </summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object gate = new object();
        private readonly string file;
        private readonly Dictionary<string, string> edits = new Dictionary<string, string>();

        public SharedPreferences(string file)
        {
            this.file = file;
        }

        private Dictionary<string, string> Read()
        {
            return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                                     : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (gate)
            {
                string value;
                return Read().TryGetValue(key, out value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(file);
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            edits[key] = value;
            return this;
        }

        public bool Commit()
        {
            lock (gate)
            {
                var values = Read();
                foreach (var edit in edits)
                    values[edit.Key] = edit.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(values));
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public Permission CheckPermission(string permName, string packageName)
        {
            return Phone.Current.IsGranted(permName) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// packageName and flags are ignored, so this always describes the running app, unlike
        /// Android, which looks up the named package and throws when it is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = Phone.Current.VersionName, VersionCode = Phone.Current.VersionCode };
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        internal View ContentView;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();

        public Intent Intent { get; set; }

        public string Title { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// OnCreate always receives null here, unlike Android, which passes the saved bundle when
        /// it recreates an activity.
        /// </summary>
        internal void PerformCreate() { OnCreate(null); }
        internal void PerformResume() { OnResume(); }
        internal void PerformPause() { OnPause(); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }

        public virtual void SetContentView(int layoutResID)
        {
            ContentView = Phone.Current.Inflate(this, layoutResID);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById(id) as T;
        }

        public void RunOnUiThread(Action action)
        {
            Phone.Current.RunOnUiThread(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Current.StartActivity(intent, this, requestCode);
        }

        public void Finish()
        {
            Phone.Current.Finish(this);
        }

        public Permission CheckSelfPermission(string permission)
        {
            return Phone.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Current.RequestPermissions(this, permissions, requestCode);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        private readonly Activity owner;

        public Dialog(Context context)
        {
            owner = context as Activity;
        }

        internal string TitleText { get; set; }
        internal string MessageText { get; set; }
        internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public void Show()
        {
            if (owner != null && !owner.Dialogs.Contains(this))
                owner.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            owner?.Dialogs.Remove(this);
        }

        public override void Dispose()
        {
            Dismiss();
        }
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            MessageText = message;
        }
    }

    public class AlertDialog : Dialog
    {
        private AlertDialog(Context context) : base(context)
        {
        }

        public void SetTitle(string title)
        {
            TitleText = title;
        }

        public void SetMessage(string message)
        {
            MessageText = message;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
        }

        public class Builder
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(text, handler);
                return this;
            }

            /// <summary>
            /// Positive and negative buttons share one list in call order here, and a second call
            /// adds another button, unlike Android, where each is its own slot and a later call
            /// replaces the earlier one.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(text, handler);
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, unlike Android, which builds a new one each
            /// time.
            /// </summary>
            public AlertDialog Create()
            {
                return dialog;
            }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance is ignored in this stub, unlike Android, which stores it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public readonly List<NotificationChannel> Channels = new List<NotificationChannel>();

        /// <summary>
        /// A channel whose id is already known is ignored entirely here, unlike Android, which
        /// updates the existing channel's name.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (!Channels.Any(c => c.Id == channel.Id))
                Channels.Add(channel);
        }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// content://authority/root-name/relative-path, for an authority of the manifest and a file
        /// under one of the roots of its provider paths.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Phone.Current.ContentUri(authority, file.AbsolutePath);
        }
    }
}

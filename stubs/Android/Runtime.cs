// Stand-in for Xamarin.Android's runtime, Java and OS parts (Android.Runtime, Java.*, Android.OS,
// Android.Net, Android.Util, Android.Graphics, Android.Content.Res, Android.Provider): what the
// app calls, answered by the device (Android.Device.Phone) from its data folder and the app's
// Resources/, Assets/ and manifest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Device;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The app has no library resources whose ids would need updating.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; private set; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static Locale Default
        {
            get { return new Locale { Language = Phone.Current.Language }; }
        }

        public string Language { get; private set; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static string Model
        {
            get { return Phone.Current.Model; }
        }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // SdkInt is always P and Release always "9" in this stub, unlike Android, where
                // both report the device's own version.
                get { return BuildVersionCodes.P; }
            }

            public static string Release
            {
                get { return "9"; }
            }
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState
        {
            // Always "mounted" in this stub, unlike Android, which reports the storage's actual
            // state.
            get { return MediaMounted; }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // This stub creates the folder under the phone's external storage before returning it,
            // unlike Android, which returns the path without creating it.
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.Current.ExternalStorage, type)).FullName);
        }
    }

    public static class StrictMode
    {
        /// <summary>
        /// Empty in this stub: no policy is applied, unlike Android.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public class VmPolicy
        {
            public class Builder
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uri;

        private Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme
        {
            get { var colon = uri.IndexOf(':'); return colon < 0 ? null : uri.Substring(0, colon); }
        }

        public override string ToString()
        {
            return uri;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string name);
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal,
        Bold,
        Italic,
        BoldItalic
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string path, TypefaceStyle style)
        {
            Path = path;
            Style = style;
        }

        public string Path { get; private set; }

        public TypefaceStyle Style { get; private set; }

        public static Typeface CreateFromAsset(Content.Res.AssetManager manager, string path)
        {
            if (path == null || !System.IO.File.Exists(manager.FullPath(path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path, TypefaceStyle.Normal);
        }

        internal Typeface WithStyle(TypefaceStyle style)
        {
            return new Typeface(Path, style);
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal string FullPath(string path)
        {
            return System.IO.Path.Combine(Phone.Current.AppFolder, "Assets", path);
        }
    }

    /// <summary>
    /// The values of the asked attributes, in the order of their ids.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        internal TypedArray(string[] values)
        {
            this.values = values;
        }

        public string GetString(int index)
        {
            return values[index];
        }

        /// <summary>
        /// Empty in this stub, unlike Android, which hands the array back for reuse.
        /// </summary>
        public void Recycle()
        {
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Content.ContentResolver resolver, string name)
            {
                // The resolver is ignored, and any name but AndroidId gives null in this stub,
                // unlike Android, which looks the setting up.
                return name == AndroidId ? Phone.Current.AndroidId : null;
            }
        }
    }
}

namespace Android.Media
{
    /// <summary>
    /// Only here so that the namespace that the app imports exists.
    /// </summary>
    public class AudioAttributes : Java.Lang.Object
    {
    }
}

namespace Android.Support.V7.App
{
    /// <summary>
    /// Only here so that the namespace that the app imports exists.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

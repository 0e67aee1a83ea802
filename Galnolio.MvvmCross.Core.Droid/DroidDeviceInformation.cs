/*
 * Answers IDeviceInformation from Android's own sources: the secure-settings Android id, Build's
 * model and release, the default Java locale's language, and the version name and code of the
 * app's package. Each getter queries again on every read, and nothing is cached.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Galnolio.MvvmCross.Core.Droid
{
    /// <summary>
    /// Device facts read from Android: the Android id, build, manifest version and locale.
    /// </summary>
    public class DroidDeviceInformation : IDeviceInformation
    {
        /// <summary>
        /// Read through the ContentResolver of Application.Context on every access, so
        /// Application.Context must already be set.
        /// </summary>
        public string ID
        {
            get { return Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
        }

        public string Name
        {
            get { return Build.Model; }
        }

        public string System
        {
            get { return "Android"; }
        }

        public string SystemVersion
        {
            get { return Build.VERSION.Release; }
        }

        public PlatformType Platform
        {
            get { return PlatformType.Droid; }
        }

        public IdiomType Idiom
        {
            // Always Phone, whatever the device is.
            get { return IdiomType.Phone; }
        }

        public string Model
        {
            get { return Build.Model; }
        }

        public string CurrentLanguage
        {
            get { return Java.Util.Locale.Default.Language; }
        }

        public string ReleaseVersion
        {
            get { return PackageInfo.VersionName; }
        }

        public string BuildVersion
        {
            // VersionCode is an int, so a code of 12 becomes "12".
            get { return PackageInfo.VersionCode.ToString(); }
        }

        /// <summary>
        /// Fetched again with flags 0 for each read of ReleaseVersion or BuildVersion.
        /// </summary>
        private static PackageInfo PackageInfo
        {
            get { return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0); }
        }
    }
}

/*
 * Configures MvvmCross for the Android app: it creates the core App, installs DebugTrace, and
 * registers Android versions of the path helper, notification, notification hub and device
 * information services. Each override calls its base first, so these registrations come after the
 * framework's own setup for that phase.
 */
using Android.Content;
using Galnolio.DataAccess;
using Galnolio.DataAccess.Droid;
using Galnolio.MvvmCross.Core;
using Galnolio.MvvmCross.Core.Droid;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using TellaVan.Core;

namespace TellaVan.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            Mvx.RegisterType<IPathHelper, DroidPathHelper>();

            // RegisterType creates a new instance on each resolve.
            Mvx.RegisterType<INotification, Notification>();
        }

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();

            Mvx.RegisterType<INotificationHub, DroidNotificationHub>();
            // A single device information instance is created here and shared by every resolve.
            Mvx.RegisterSingleton<IDeviceInformation>(new DroidDeviceInformation());
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
        }
    }
}

/*
 * Launcher activity that shows the splash layout while MvvmCross starts; NoHistory drops it from
 * the back stack. It initializes Firebase. If the launching intent carries a url extra, it passes
 * that URL to PushMessageHandlerService.ShowNotification, but only when it is an absolute https
 * link to one of the two portal hosts.
 */
using Android.App;
using Android.Content.PM;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using TellaVan.Core.ViewModels;
using TellaVan.Core;
using Firebase;


namespace TellaVan.Droid
{
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/app_icon", Theme = "@style/Theme.Splash", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreenView)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            FirebaseApp.InitializeApp(this);

            var extras = Intent.Extras;

            if (extras != null)
            {
                string url = extras.GetString("url");
                // Any app can start this activity with a link, so only https links into the
                // portal are opened.
                System.Uri link;
                // A missing extra gives null, so TryCreate fails. The host checks are exact, so
                // http links and subdomains of the two hosts are skipped.
                if (System.Uri.TryCreate(url, System.UriKind.Absolute, out link) && link.Scheme == System.Uri.UriSchemeHttps
                    && (link.Host == "secure.portal.example" || link.Host == "secure.housingportal.example"))
                {
                    Services.PushMessageHandlerService.ShowNotification(url);
                }
            }
        }
    }
}

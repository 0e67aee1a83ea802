/*
 * Implements INotification by showing an alert on whichever activity MvvmCross reports as on top;
 * the alert's title is the given text and it has a single OK button.
 */
using Android.App;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform.Droid.Platform;
using TellaVan.Core;
using MvvmCross.Platform;

namespace TellaVan.Droid
{
    public class Notification : INotification
    {
        private Activity TopActivity
        {
            get
            {
                var topActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
                return topActivity.Activity;
            }
        }
        public void Notify(string alertText)
        {
            // Building and showing the dialog on the UI thread lets Notify be called from any
            // thread.
            TopActivity.RunOnUiThread(() =>
            {
                AlertDialog alert = new AlertDialog.Builder(TopActivity).Create();
                alert.SetTitle(alertText);
                alert.SetButton("OK", (sender, e) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            });
        }
    }
}

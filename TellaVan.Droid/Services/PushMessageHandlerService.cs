/*
 * Receives Firebase data messages and turns a message's "url" into navigation in BrowserActivity.
 * If the top activity is a BrowserActivity, the instance handler shows an alert with the title and
 * body on the UI thread and opens the URL when OK is pressed; the static overload opens it
 * directly. Otherwise the URL is saved under "navigationUrl" in the "userPref" preferences for
 * later use. Messages without a URL are ignored.
 */
using Android.App;
using Firebase.Messaging;
using TellaVan.Core;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform.Droid.Platform;
using System.Collections.Generic;
using Android.Content;
using System.IO;
using MvvmCross.Platform;

namespace TellaVan.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushMessageHandlerService : FirebaseMessagingService
    {

        public override void OnMessageReceived(RemoteMessage message)
        {
            ShowNotification(message.Data);
        }
        private void ShowNotification(IDictionary<string, string> data)
        {
            if (data == null)
            {
                return;
            }
            // TryGetValue writes null into its out argument when a key is missing, so these empty
            // defaults do not survive; a message without "title" gives a null title.
            var title = string.Empty;
            var body = string.Empty;
            var url = string.Empty;
            data.TryGetValue("title", out title);
            data.TryGetValue("body", out body);
            data.TryGetValue("url", out url);
            // Whitespace-only URLs count as absent, so a message with only title and body shows
            // nothing.
            if (!string.IsNullOrWhiteSpace(url))
            {
                // The null-conditional covers a missing top activity, and a non-MvvmCross activity
                // casts to null; both fail the BrowserActivity test and take the else branch.
                var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as MvvmCross.Droid.Views.IMvxAndroidView;
                if (activity is BrowserActivity)
                {
                    (activity as BrowserActivity).RunOnUiThread(() =>
                    {
                        var dialog = new Android.App.AlertDialog.Builder(activity as BrowserActivity);
                        var alert = dialog.Create();
                        alert.SetTitle(title);
                        alert.SetMessage(body);

                        // Navigation happens only on OK; this branch does not store the URL, so
                        // closing the dialog another way drops it.
                        alert.SetButton("OK", (c, ev) =>
                        {
                            (activity as BrowserActivity).DisplayContentAfterLogin(url);
                        });
                        alert.Show();
                    });
                }
                else
                {
                    // Commit writes synchronously, so the URL is stored before the method returns.
                    var preferences = Android.App.Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
                    var editor = preferences.Edit();
                    editor.PutString("navigationUrl", url);
                    editor.Commit();
                }
            }
        }

        // Same routing as the instance handler but without a dialog, for callers that already hold
        // a URL.
        public static void ShowNotification(string url)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as MvvmCross.Droid.Views.IMvxAndroidView;
            if (activity is BrowserActivity)
            {
                (activity as BrowserActivity).RunOnUiThread(() =>
                {
                    (activity as BrowserActivity).DisplayContentAfterLogin(url);
                });
            }
            else
            {
                var preferences = Android.App.Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
                var editor = preferences.Edit();
                editor.PutString("navigationUrl", url);
                editor.Commit();
            }
        }
    }
}

/*
 * Registers the high-importance global push notification channel whenever the Android application
 * process starts, so the channel exists before push messages are shown.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase;
using Firebase.Iid;
using Firebase.Messaging;
using Java.Util;
using System;

namespace TellaVan.Droid.Utils
{
    [Application]
    public class JaltevioApplication : Application
    {
        /// <summary>
        /// Android uses this JNI constructor to create the managed wrapper for the Java-side
        /// application object.
        /// </summary>
        public JaltevioApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();

            // Runs on each process start; creating a channel that already exists with the same id
            // does not duplicate it.
            CreateNotificationChannel(DroidNotificationHub.GLOBAL_PUSH_CHANNEL_ID, Application.Context.GetString(Resource.String.global_push_channel_name));
        }

        private void CreateNotificationChannel(string channelId, string channelName)
        {
            // Channels exist only from API 26 (Oreo); older versions skip this step.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new Android.App.NotificationChannel(channelId, channelName, Android.App.NotificationImportance.High);
                // Public visibility shows the notification's full content on a secure lock screen.
                channel.LockscreenVisibility = NotificationVisibility.Public;

                var notificationManager = (Android.App.NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}

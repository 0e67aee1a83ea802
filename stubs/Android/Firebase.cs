// Stand-in for Firebase on the device (Firebase, Firebase.Iid, Firebase.Messaging): a token per
// install kept in the data folder until DeleteInstanceId; the device delivers a push message to
// the app's messaging service on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Device;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Android.Content.Context context)
        {
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            get { return Phone.Current.Kept("firebase-token", () => Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + ":" + Guid.NewGuid().ToString("N")); }
        }

        public void DeleteInstanceId()
        {
            File.Delete(Path.Combine(Phone.Current.DataFolder, "firebase-token"));
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; private set; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

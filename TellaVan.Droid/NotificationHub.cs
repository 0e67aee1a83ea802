/*
 * Registers and unregisters this device for push notifications through the account repository,
 * using the Firebase token and the "FedAuth" cookie kept in the "userPref" shared preferences.
 * Register hands the current token to RegisterNotificationHub, which first gets a registration id,
 * saves it under "RegistrationId", then registers the device with token, id, cookie and device id.
 * UnRegister deletes the Firebase instance id and then asks the repository to drop the device, but
 * only when both cookie and saved registration id exist. Both paths log failures rather than
 * throw, and being async void, callers cannot await them.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase.Iid;
using MvvmCross.Droid.Platform;
using System;
using System.Text;
using TellaVan.Core;
namespace TellaVan.Droid
{
    public class DroidNotificationHub :    INotificationHub
    {

        public static readonly string GLOBAL_PUSH_CHANNEL_ID = "JaltevioPushChannel";

        public void Register()
        {
            // RegisterNotificationHub returns early on a null or empty token, so nothing is
            // registered until Firebase has issued one.
            RegisterNotificationHub(FirebaseInstanceId.Instance.Token);
        }

        public async void UnRegister()
        {
            // The Firebase deletion has its own try so a failure here is logged and does not stop
            // the server-side unregistration below.
            try
            {
                // Deletes any firebase registration
                FirebaseInstanceId.Instance.DeleteInstanceId();
            }
            catch (Exception e)
            {
                Galnolio.MvvmCross.Logger.Logger.Instance.Error(e.ToString());
            }

            try
            {
                var accountApi = MvvmCross.Platform.Mvx.Resolve<DataAccess.IAccountRepository>();
                var preferences = Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
                var cookie = preferences.GetString("FedAuth", string.Empty);
                // The registration id is only a guard here; it is written by
                // RegisterNotificationHub, and the empty default makes a missing key count as not
                // registered.
                var registrationId = preferences.GetString("RegistrationId", string.Empty);

                if (string.IsNullOrEmpty(cookie)
                    || string.IsNullOrEmpty(registrationId))
                {
                    // ei saada poistaa jos ei pitäisi olla olemassakaan
                    return;
                }

                var deviceId = MvvmCross.Platform.Mvx.Resolve<Galnolio.MvvmCross.Core.IDeviceInformation>().ID;

                // Delete device if unregister id isn't null
                await accountApi.UnregisterDevice(
                    deviceId,
                    cookie,
                    Constants.PmcID);

                Galnolio.MvvmCross.Logger.Logger.Instance.Info("push notification unregistered");
            }
            catch (Exception e)
            {
                Galnolio.MvvmCross.Logger.Logger.Instance.Error(e.ToString());
            }
        }

        private async void RegisterNotificationHub(string devToken)
        {
            if (string.IsNullOrEmpty(devToken))
            {
                return;
            }
            try
            {
                var accountApi = MvvmCross.Platform.Mvx.Resolve<DataAccess.IAccountRepository>();
                var preferences = Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
                var cookie = preferences.GetString("FedAuth", string.Empty);

                // The registration id is committed before RegisterDevice runs, so a later
                // UnRegister still finds it even if device registration then fails.
                var registrationId = await accountApi.RegisterId(cookie, Constants.PmcID);
                var editor = preferences.Edit();
                editor.PutString("RegistrationId", registrationId);
                editor.Commit();

                var deviceId = MvvmCross.Platform.Mvx.Resolve<Galnolio.MvvmCross.Core.IDeviceInformation>().ID;
                // The same cookie that fetched the registration id authenticates this call; "gcm"
                // is sent as a literal alongside the Firebase token.
                await accountApi.RegisterDevice(
                    devToken,
                    Constants.PmcID,
                    "gcm",
                    registrationId,
                    cookie,
                    deviceId);
                Galnolio.MvvmCross.Logger.Logger.Instance.Info("push notification registered");
            }
            catch (Exception e)
            {
                Galnolio.MvvmCross.Logger.Logger.Instance.Error(e.ToString());
            }
        }
    }


    /// <summary>
    /// PmcID is sent with every register and unregister call made in this file.
    /// </summary>
    public class Constants
    {

        public static string PmcID = "00000000-0000-0000-0000-000000000000";

    }
}

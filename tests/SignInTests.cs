/*
 * Signs in through the app's login screen against the portal and checks what follows: the browser
 * screen, the FedAuth cookie, the push registration, a wrong password, saved credentials, the
 * reset-password link and sign-out. The Portal helpers are shared with the other test classes.
 * They read the portal's kept state over HTTPS and read the app's userPref preferences, so tests
 * can check both sides without going through the UI.
 */
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Device;
using Android.Webkit;
using Android.Widget;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Firebase.Iid;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using TellaVan.Droid;
using Xunit;

namespace TellaVan.Tests
{
    public static class Portal
    {
        public const string Start = "https://secure.portal.example/";
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// What the portal stand-in kept: logins, registrations and log entries.
        /// </summary>
        public static JObject State()
        {
            // Blocks on .Result, so tests see the state as it is at the moment of the call.
            return JObject.Parse(http.GetStringAsync("https://logger.example/standin/state").Result);
        }

        public static JToken[] RegistrationsOf(Phone phone)
        {
            // Matching on deviceId limits the result to this phone, since registrations from
            // earlier tests stay on the portal.
            return State()["registrations"].Where(r => (string)r["deviceId"] == phone.AndroidId).ToArray();
        }

        /// <summary>
        /// Fills both fields and taps the login button; the defaults are the account the other
        /// tests sign in with.
        /// </summary>
        public static Phone SignIn(this Phone phone, string password = "Spring-2026", string login = "tenant1")
        {
            phone.Type("loginEditText", login);
            phone.Type("passwordEditText", password);
            phone.Click("loginButton");
            return phone;
        }

        /// <summary>
        /// Reads the app's private userPref file, where it keeps the FedAuth cookie, the
        /// registration id and the pending navigation URL.
        /// </summary>
        public static string Preference(string name)
        {
            return Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private).GetString(name, null);
        }
    }

    public class SignInTests
    {
        [Fact]
        public void SignInOpensThePortalAndRegistersThePhone()
        {
            var phone = Device.Start().SignIn();

            Assert.IsType<BrowserActivity>(phone.Top);
            Assert.Equal(Portal.Start, phone.Find<WebView>("webView").Url);
            Assert.Equal("Housing portal", phone.Find<WebView>("webView").Title);
            var fedAuth = Portal.Preference("FedAuth");
            // The preference holds the whole "FedAuth=value" pair, in the same form the WebView
            // cookie store returns for the portal.
            Assert.StartsWith("FedAuth=", fedAuth);
            Assert.Equal(fedAuth, CookieManager.Instance.GetCookie(Portal.Start));
            // One registration must exist: created for tenant1, then filled with the platform
            // "gcm", the Firebase token as handle, and this phone's id.
            var registration = Portal.RegistrationsOf(phone).Single();
            Assert.Equal(Portal.Preference("RegistrationId"), (string)registration["registrationId"]);
            Assert.Equal(FirebaseInstanceId.Instance.Token, (string)registration["handle"]);
            Assert.Equal("gcm", (string)registration["platform"]);
            Assert.Equal(Constants.PmcID, (string)registration["pmcId"]);
            Assert.Equal("tenant1", (string)registration["user"]);
            Assert.Null(phone.Crash);

            // A non-ASCII password must reach the SOAP login intact.
            Assert.IsType<BrowserActivity>(Device.Start().SignIn("Весна-2026", "tenant3").Top);
        }

        [Fact]
        public void WrongPasswordShowsTheMarksAndClearsTheFields()
        {
            var phone = Device.Start();
            // The portal records every login attempt, so the count before and after shows the
            // wrong password was really sent.
            var logins = Portal.State()["logins"].Count();

            phone.SignIn("wrong");

            Assert.IsType<LoginActivity>(phone.Top);
            Assert.Equal(logins + 1, Portal.State()["logins"].Count());
            Assert.True(phone.Visible("loginIncorrectTextView"));
            Assert.True(phone.Visible("passwordIncorrectImage"));
            Assert.Equal("", phone.Find<EditText>("loginEditText").Text);
            Assert.Equal("", phone.Find<EditText>("passwordEditText").Text);
            Assert.Empty(Portal.RegistrationsOf(phone));
        }

        [Fact]
        public void SavedCredentialsOpenTheBrowserOnTheNextStart()
        {
            var folder = DataFolder.New();
            Device.Start(folder).SignIn();

            // A second start from the same data folder signs in with the saved credentials and
            // skips the login screen.
            var phone = Device.Start(folder);

            Assert.IsType<BrowserActivity>(phone.Top);
            Assert.Equal(Portal.Start, phone.Find<WebView>("webView").Url);
        }

        [Fact]
        public void ResetPasswordOpensTheResetPageInTheBrowserApp()
        {
            var phone = Device.Start();

            phone.Click("resetPasswordButton");

            Assert.Equal("browser: android.intent.action.VIEW https://www.portal.example/unohtuiko-salasana/", phone.Sent.Single());
            Assert.IsType<LoginActivity>(phone.Top);
        }

        [Fact]
        public void SignOutLinkForgetsTheUserAndUnregistersThePhone()
        {
            var phone = Device.Start().SignIn();
            Assert.Single(Portal.RegistrationsOf(phone));

            // Link 5 on the home page is the sign-out link, which must clear the saved
            // credentials, the registration and the cookie.
            phone.Tap(5);

            Assert.IsType<LoginActivity>(phone.Top);
            Assert.Equal("", Mvx.Resolve<ISettings>().GetValue("login", ""));
            Assert.Equal("", Mvx.Resolve<ISettings>().GetValue("password", ""));
            Assert.Empty(Portal.RegistrationsOf(phone));
            Assert.Null(CookieManager.Instance.GetCookie(Portal.Start));
        }
    }
}

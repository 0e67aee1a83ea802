/*
 * Checks the app's first screen through the Phone test harness. The Device helpers boot the app
 * from the Setup assembly with a data folder and optional launch extras. The tests then read
 * views, bindings, the notification channel and the services resolved from Mvx. Each test calls
 * Device.Start itself rather than sharing a phone.
 */
using System.Linq;
using Android.App;
using Android.Device;
using Android.Views;
using Android.Widget;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Galnolio.MvvmCross.Core;
using Galnolio.MvvmCross.Logger;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Plugins.WebBrowser;
using TellaVan.Core.ViewModels;
using TellaVan.Droid;
using Xunit;

namespace TellaVan.Tests
{
    public static class Device
    {
        public static Phone Start(string dataFolder = null, string notificationUrl = null)
        {
            // Extras stay null unless a URL is given; the URL is then passed under the "url" key.
            var extras = notificationUrl == null ? null : new System.Collections.Generic.Dictionary<string, string> { { "url", notificationUrl } };
            // When no folder is given, DataFolder.New() supplies one for this boot.
            return Phone.Boot(typeof(Setup).Assembly, dataFolder ?? DataFolder.New(), extras);
        }

        public static bool Visible(this Phone phone, string id)
        {
            // Only ViewStates.Visible counts, so Invisible and Gone both give false.
            return phone.Find<View>(id).Visibility == ViewStates.Visible;
        }
    }

    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginScreenAfterSetup()
        {
            var phone = Device.Start();

            Assert.IsType<LoginActivity>(phone.Top);
            Assert.Equal("", phone.Find<EditText>("loginEditText").Text);
            Assert.Equal("Incorrect login or password", phone.Find<TypefaceTextView>("loginIncorrectTextView").Text);
            Assert.Equal("fonts/AppFont.ttf", phone.Find<TypefaceTextView>("loginIncorrectTextView").Typeface.Path);
            // A TypefaceTextView built in code has no typeface, so the font path checked on the
            // login label is not a default of the class.
            Assert.Null(new TypefaceTextView(phone.Top).Typeface);
            Assert.False(phone.Visible("loginIncorrectImage"));
            var channel = phone.NotificationManager.Channels.Single();
            Assert.Equal(("JaltevioPushChannel", "Portal messages"), (channel.Id, channel.Name));
            Assert.Equal(phone.AndroidId, Mvx.Resolve<IDeviceInformation>().ID);
            Assert.Same(phone.Top, Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity);
            Assert.NotNull(Mvx.Resolve<ISettings>());
            Assert.NotNull(Mvx.Resolve<IMvxWebBrowserTask>());
            Assert.NotNull(Logger.Instance);
            Assert.Null(phone.Crash);
        }

        [Fact]
        public void LoginFieldsAreBoundBothWays()
        {
            var phone = Device.Start();
            var model = ((LoginActivity)phone.Top).CurrentViewModel;

            phone.Type("loginEditText", "ann");
            phone.Type("passwordEditText", "pw");
            Assert.Equal(("ann", "pw"), (model.Login, model.Password));
            // The screen dump shows the two-character password as two asterisks, not as its text.
            Assert.Contains("passwordEditText: **", phone.Screen());

            // The change is made through phone.Run and then read back from the field, which checks
            // binding from view model to view.
            phone.Run(() => model.Login = "");
            Assert.Equal("", phone.Find<EditText>("loginEditText").Text);
        }

        [Fact]
        public void EmptyPasswordShowsTheIncorrectMarks()
        {
            var phone = Device.Start();
            // The portal's login count is taken before the click, so an equal count afterwards
            // shows that an empty password sent no login.
            var logins = Portal.State()["logins"].Count();

            phone.Type("loginEditText", "ann");
            phone.Click("loginButton");

            Assert.True(phone.Visible("loginIncorrectTextView"));
            Assert.True(phone.Visible("loginIncorrectImage"));
            Assert.True(phone.Visible("passwordIncorrectImage"));
            Assert.IsType<LoginActivity>(phone.Top);
            Assert.Equal(logins, Portal.State()["logins"].Count());
        }
    }
}

/*
 * Drives the signed-in app's browser screen against the portal pages: link taps and back
 * navigation, document downloads behind the storage permission, the dialog shown when no reader
 * exists, and the file picker of upload forms.
 */
using System.IO;
using System.Linq;
using Android.Webkit;
using TellaVan.Droid;
using Xunit;

namespace TellaVan.Tests
{
    public class BrowserTests
    {
        /// <summary>
        /// Every assertion on URLs reads the one WebView whose id is webView.
        /// </summary>
        private static WebView Web(Android.Device.Phone phone)
        {
            return phone.Find<WebView>("webView");
        }

        [Fact]
        public void TappedLinkLoadsAndBackGoesBackToTheCustomClient()
        {
            // Tap numbers follow the order of links on the portal home page: 1 News, 2 House
            // rules.pdf, 3 Lease.docx, 4 upload page, 5 sign-out, 6 Sauna times on the public
            // host, 7 the archived minutes.
            var phone = Device.Start().SignIn();

            phone.Tap(1);
            Assert.Equal(Portal.Start + "news.aspx", Web(phone).Url);
            // On the news page, link 2 is the mailto link, so this checks that a non-web scheme
            // does not crash the app.
            phone.Tap(2);
            Assert.Null(phone.Crash);
            phone.Click("backButton");
            Assert.Equal(Portal.Start, Web(phone).Url);
            Assert.DoesNotContain("(progress)", phone.Screen());

            // The sign-out link ends the session in the app itself, so the login screen comes back
            // on top.
            phone.Tap(5);
            Assert.IsType<LoginActivity>(phone.Top);
        }

        [Fact]
        public void PdfDownloadWaitsForPermissionThenOpensInTheReader()
        {
            var phone = Device.Start().SignIn();

            var file = Path.Combine(phone.ExternalStorage, "Download", "House rules.pdf");
            phone.Tap(2);
            // Refusing the permission must drop the download: no file is written.
            phone.Answer(false);
            Assert.False(File.Exists(file));

            phone.Tap(2);
            Assert.Contains("permission request: android.permission.WRITE_EXTERNAL_STORAGE", phone.Screen());
            phone.Answer(true);

            // The portal writes "{name} for {user}", so this proves the download carried tenant1's
            // FedAuth cookie.
            Assert.Equal("House rules.pdf for tenant1", File.ReadAllText(file));
            Assert.Equal("reader: android.intent.action.VIEW content://com.tellavan.droid.FileProvider/downloads/House%20rules.pdf application/pdf",
                         phone.Sent.Single());

            phone.Tap(6);
            // The public host gets no cookie, so the portal answers "everyone".
            Assert.Equal("Sauna times.pdf for everyone", File.ReadAllText(Path.Combine(phone.ExternalStorage, "Download", "Sauna times.pdf")));
            // The archive path has no route on the portal, so nothing is saved and the app must
            // not crash.
            phone.Tap(7);
            Assert.False(File.Exists(Path.Combine(phone.ExternalStorage, "Download", "Minutes 2019.pdf")));
            Assert.Null(phone.Crash);
        }

        [Fact]
        public void DocumentWithoutReaderOffersTheStoreOrSaysWhereItIs()
        {
            var phone = Device.Start().SignIn();
            phone.Tap(2);
            phone.Answer(true);
            // The first download grants the permission; clearing Sent leaves only the intents from
            // the Lease taps.
            phone.Sent.Clear();

            phone.Tap(3);
            Assert.Contains("dialog: No document reader found / Redirect to Google Play? [Redirect] [No, thanks]", phone.Screen());
            phone.Press("No, thanks");
            var folder = Path.Combine(phone.ExternalStorage, "Download");
            Assert.Equal("File 'Lease.docx' saved to '" + folder + "' folder.", phone.Toasts.Single());
            Assert.True(File.Exists(Path.Combine(folder, "Lease.docx")));

            phone.Tap(3);
            phone.Press("Redirect");
            Assert.Equal("store: android.intent.action.VIEW market://details?id=org.documentfoundation.libreoffice", phone.Sent.Single());
        }

        [Fact]
        public void FileInputGetsThePickedFileOrNothing()
        {
            var phone = Device.Start().SignIn();
            phone.Tap(4);

            phone.Tap(1);
            Assert.Contains("file picker", phone.Screen());
            phone.Pick("/etc/hostname");
            Assert.Contains("[1] file input, received: file:///etc/hostname", phone.Screen());
            // After a pick the pending upload callback must be cleared, so a later file input
            // starts fresh.
            Assert.Null(((BrowserActivity)phone.Top).mUploadMessage);

            phone.Tap(1);
            // Cancelling the picker still answers the page, with no file.
            phone.Pick(null);
            Assert.Contains("[1] file input, received: nothing", phone.Screen());
        }
    }
}

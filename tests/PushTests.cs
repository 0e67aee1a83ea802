/*
 * Checks how the app handles push messages in three situations: while the browser screen is
 * showing, while another screen is showing, and when the app is started from a notification.
 * Messages only lead somewhere when they carry a portal URL. The last test looks through the log
 * entries the portal kept for this phone's device id and checks the values the app fills in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Webkit;
using TellaVan.Droid;
using Xunit;

namespace TellaVan.Tests
{
    public class PushTests
    {
        private const string News = Portal.Start + "news.aspx";

        private static Dictionary<string, string> Message(string url)
        {
            // A null url gives a message with no link, which must show no dialog.
            return new Dictionary<string, string> { { "title", "Sauna" }, { "body", "Open again" }, { "url", url } };
        }

        [Fact]
        public void MessageOverTheBrowserAsksThenOpensItsLink()
        {
            var phone = Device.Start().SignIn();
            phone.Push(Message(null));
            Assert.DoesNotContain("dialog:", phone.Screen());

            phone.Push(Message(News));
            Assert.Contains("dialog: Sauna / Open again [OK]", phone.Screen());
            phone.Press("OK");

            Assert.Equal(News, phone.Find<WebView>("webView").Url);
        }

        [Fact]
        public void MessageOverAnotherScreenOpensOnceWhenTheBrowserStarts()
        {
            var folder = DataFolder.New();
            var phone = Device.Start(folder);

            phone.Push(Message(News));
            // Before sign-in the link is stored in the navigationUrl preference and opened once
            // the browser screen starts.
            Assert.Equal(News, Portal.Preference("navigationUrl"));
            phone.SignIn();
            Assert.Equal(News, phone.Find<WebView>("webView").Url);

            // Starting again from the same data folder shows the start page, so the stored link is
            // used only once.
            phone = Device.Start(folder);
            Assert.Equal(Portal.Start, phone.Find<WebView>("webView").Url);
        }

        [Fact]
        public void OpenedNotificationShowsItsLinkAfterTheStart()
        {
            var folder = DataFolder.New();
            Device.Start(folder).SignIn();

            // Starting from a notification with saved credentials goes straight to the browser at
            // the notification's link.
            var phone = Device.Start(folder, News);

            Assert.IsType<BrowserActivity>(phone.Top);
            Assert.Equal(News, phone.Find<WebView>("webView").Url);

            // A link outside the portal is not followed; the start page loads instead.
            phone = Device.Start(folder, "https://www.example.org/");
            Assert.Equal(Portal.Start, phone.Find<WebView>("webView").Url);
        }

        [Fact]
        public void AppLogLinesReachTheLogServerWithTheSessionParameters()
        {
            var phone = Device.Start().SignIn();

            XElement entry = null;
            // Entries are posted asynchronously, so the test polls the kept log entries until one
            // carries this phone's device id.
            Until.True(() => (entry = Portal.State()["logs"].Select(l => XElement.Parse((string)l))
                .FirstOrDefault(l => (string)l.Element("DeviceId") == phone.AndroidId)) != null);
            Assert.Equal("push notification registered", (string)entry.Element("Message"));
            Assert.Equal("Info", (string)entry.Element("Level"));
            Assert.Equal(new[] { "TellaVan", "1.0(1)", "Pixel 3", "Android", "9", "Release" },
                new[] { "AppId", "AppVersion", "DeviceType", "System", "SystemVersion", "LogLevel" }.Select(n => (string)entry.Element(n)));
        }
    }
}

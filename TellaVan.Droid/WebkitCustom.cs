/*
 * Handles the web view's navigation and the sign-in that it depends on. CustomWebViewClient shows
 * the progress indicator when it is created and hides it when a page finishes. It raises
 * LogoutUrlReached when a login or sign-out page starts, sends document links to
 * OpenPdfOrOfficeFile, loads other web links in the same view and hands other schemes to other
 * apps. AuthorizeUser posts the saved credentials as a SOAP Login call. On success it copies the
 * FedAuth cookie into the WebView cookie store and into shared preferences. The event and the
 * callback are invoked without null checks, so both must be set before navigation.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Java.IO;
using Galnolio.MvvmCross.Core.Droid;
using Galnolio.MvvmCross.Logger;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.UI;
using MvvmCross.Core.Views;
using System.Net;
using System.IO;
using System.Xml;
using System.Net.Http;
using System.Linq;
using TellaVan.Core;
using TellaVan.Core.ViewModels;
using MvvmCross.Droid.Views;

namespace TellaVan.Droid
{
    public class CustomWebViewClient : WebViewClient
    {
        private ProgressIndicator progressIndicator;
        public delegate void UrlReached();
        public Action<string> OpenPdfOrOfficeFile { get; set; }
        public event UrlReached LogoutUrlReached;

        public CustomWebViewClient(ProgressIndicator progressIndicator)
        {
            this.progressIndicator = progressIndicator;

            this.progressIndicator.IsVisible = true;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            if (url.Contains("Login.aspx") || url.Contains("customsignout.aspx") || url.Contains("AccessDenied.aspx") || url.Contains("authn_signout.aspx"))
            {
                LogoutUrlReached();
            }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            if (url.Contains("Login.aspx") || url.Contains("authentication.asmx") || url.Contains("customsignout.asmx") || url.Contains("authn_signout.aspx"))
            {
                this.progressIndicator.IsVisible = false;
            }
            else
            {
                // Every finished page hides the indicator, whichever branch runs.
                this.progressIndicator.IsVisible = false;
            }
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // http and https URLs are handled here; other schemes such as mailto or tel go to the
            // else branch.
            if (URLUtil.IsNetworkUrl(url))
            {
                // This is a case-insensitive substring test anywhere in the URL. A URL ending in
                // /Report.PDF?x=1 matches .pdf, and .docx, .xlsx or .pptx match through their
                // shorter prefixes.
                if (url.ToLower().Contains(".pdf") || url.ToLower().Contains(".doc") ||
                    url.ToLower().Contains(".xls") || url.ToLower().Contains(".ppt") ||
                    url.ToLower().Contains(".pps") || url.ToLower().Contains(".odt") ||
                    url.ToLower().Contains(".ods") || url.ToLower().Contains(".sxc") ||
                     url.ToLower().Contains(".sxw") || url.ToLower().Contains(".sdp") ||
                    url.ToLower().Contains(".sdd"))
                {
                    OpenPdfOrOfficeFile(url);
                }
                else
                {
                    // Loading the URL here, together with returning true below, keeps all web
                    // navigation inside this view.
                    view.LoadUrl(url);
                }
            }
            else
            {
                // ACTION_VIEW lets the system pick an app for the URI; if the view's context is
                // not an Activity, nothing is opened.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                var activity = view.Context as Activity;
                if (activity != null)
                {
                    // A link whose scheme no installed app handles is left alone.
                    try
                    {
                        activity.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        Logger.Instance?.Warning("No app handles " + url);
                    }
                }
            }

            // Returning true tells the WebView not to load the URL itself, because every case is
            // handled above.
            return true;
        }
    }

    public static class JaltevioAuthorization
    {
        /// <summary>
        /// Returns false when a credential is missing or empty, when the call throws, when the
        /// status is not OK, or when no ErrorCode element reads NoError.
        /// </summary>
        public static bool AuthorizeUser()
        {
            try
            {
                var settings = Mvx.Resolve<ISettings>();
                var login = settings.GetValue<string>("login", string.Empty, false);
                var password = settings.GetValue<string>("password", string.Empty, false);

                if (login == string.Empty || password == string.Empty)
                {
                    return false;
                }
                // HTML-encoding escapes characters such as < and &, so the credentials cannot
                // break the XML; a password a<b is sent as a&lt;b.
                login = WebUtility.HtmlEncode(login);
                password = WebUtility.HtmlEncode(password);

                var soap =
                    $"<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n  <soap:Body>\r\n    <Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\">\r\n      <username>{login}</username>\r\n      <password>{password}</password>\r\n    </Login>\r\n  </soap:Body>\r\n</soap:Envelope>";

                var webRequest = (HttpWebRequest)WebRequest.Create("https://secure.portal.example/_vti_bin/authentication.asmx");
                byte[] soapByteArray = System.Text.Encoding.UTF8.GetBytes(soap);
                webRequest.ContentType = "text/xml; charset=utf-8";
                webRequest.ContentLength = soapByteArray.Length;
                webRequest.Method = "POST";
                // ServicePoint settings are shared by all requests to this host. The lease timeout
                // of 60000 ms recycles a connection after one minute.
                webRequest.ServicePoint.ConnectionLimit = 1000;
                webRequest.ServicePoint.ConnectionLeaseTimeout = 60000;

                string message = $"Number of this client's connections: { webRequest.ServicePoint.CurrentConnections}";

                // More than 998 open connections logs an error, more than 500 logs a warning, and
                // more than 50 logs an info line. For example, 600 gives a warning and 50 logs
                // nothing.
                if (webRequest.ServicePoint.CurrentConnections > 998)
                {
                    Logger.Instance?.Error(message);
                }
                else if (webRequest.ServicePoint.CurrentConnections > 500)
                {
                    Logger.Instance?.Warning(message);
                }
                else if (webRequest.ServicePoint.CurrentConnections > 50)
                    Logger.Instance?.Info(message);

                // Without a cookie container, the response's Cookies collection stays empty and
                // FedAuth could not be read.
                var cookieContainer = new CookieContainer();
                webRequest.CookieContainer = cookieContainer;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(soapByteArray, 0, soapByteArray.Length);
                    // The request body must be complete before GetResponse sends the call.
                    stream.Close();

                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var replyStream = response.GetResponseStream())
                            {
                                var doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.Load(replyStream);
                                var nodes = doc.GetElementsByTagName("ErrorCode");
                                for (var i = 0; i < nodes.Count; i++)
                                {
                                    if (nodes[i].InnerXml == "NoError")
                                    {
                                        // If the reply carries no FedAuth cookie, this is null and
                                        // the next call throws, which the catch turns into false.
                                        Cookie authenticationCookie = response.Cookies["FedAuth"];
                                        SetCookieViaManager(authenticationCookie);
                                        var prefs = Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
                                        var prefEditor = prefs.Edit();
                                        // The preference is stored as a ready header pair,
                                        // FedAuth=<value>.
                                        prefEditor.PutString("FedAuth", "FedAuth=" + authenticationCookie.Value);
                                        prefEditor.Commit();
                                        response.Close();
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Stores name=value for the cookie's domain in the WebView cookie store, which all web
        /// views in the app share. The cookie's path, expiry and secure flags are not copied.
        /// </summary>
        private static void SetCookieViaManager(System.Net.Cookie cookie)
        {
            var cookieManager = Android.Webkit.CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            var value = cookie.Value;
            var domain = cookie.Domain;
            var name = cookie.Name;
            cookieManager.SetCookie(domain, name + "=" + value);
        }
    }
}

/*
 * Web view client that hides the progress indicator and calls NavigationByButtonFinished when a
 * page finishes loading. It also calls it as soon as a login, sign-out or access-denied page
 * starts, and then skips the base OnPageStarted. NavigationByButtonFinished is invoked without a
 * null check, so it must be assigned before the view navigates.
 */
using Android.Views;
using Android.Webkit;
using Galnolio.MvvmCross.Core.Droid;
using System;
using System.Linq;
using Android.Graphics;

namespace TellaVan.Droid
{
    public class ManualWebViewClient : WebViewClient
    {
        ProgressIndicator progressIndicator;

        public Action NavigationByButtonFinished;

        public ManualWebViewClient(ProgressIndicator progressIndicator)
        {
            this.progressIndicator = progressIndicator;
            this.progressIndicator.IsVisible = false;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            // This is a case-sensitive substring match anywhere in the URL, including the query
            // string.
            if (url.Contains("Login.aspx") || url.Contains("customsignout.asmx") || url.Contains("AccessDenied.aspx") || url.Contains("authn_signout.aspx"))
            {
                NavigationByButtonFinished();
            }
            else
            {
                base.OnPageStarted(view, url, favicon);
            }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            this.progressIndicator.IsVisible = false;
            base.OnPageFinished(view, url);
            NavigationByButtonFinished();
        }
    }
}

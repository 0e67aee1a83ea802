/*
 * Hosts a WebView that opens either a URL saved in shared preferences or a fixed login redirect
 * page, and handles back navigation, file chooser results and document downloads for it. The page
 * client raises a logout event that runs the login command and a file-open event that calls
 * DownloadFileAsync. The back button swaps in a second client until its navigation ends. A
 * download that still needs storage permission waits in fileUrl until OnRequestPermissionsResult
 * restarts it. Files are fetched with the WebView's FedAuth cookie, saved to the public Downloads
 * folder and opened through a FileProvider URI, with a store prompt when no viewer exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Galnolio.MvvmCross.Core.Droid;
using Galnolio.MvvmCross.Logger;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using TellaVan.Core.ViewModels;
using IValueCallback = Android.Webkit.IValueCallback;


namespace TellaVan.Droid
{
    [Activity(Label = "BrowserView", Theme = "@style/Theme.Browser")]
    public class BrowserActivity : BaseActivity<BrowserViewModel>
    {
        /// <summary>
        /// Chooses which store page RedirectToStore opens: the PDF reader for PDF URLs, the office
        /// package for everything else.
        /// </summary>
        enum PackagesEnum
        {
            AdobeReader,
            LibreOffice
        }

        private const string adobeReaderPackageName = "com.adobe.reader";
        private const string libreOfficePackageName = "org.documentfoundation.libreoffice";
        /// <summary>
        /// Request code that OnActivityResult matches before it passes a chosen file to
        /// mUploadMessage.
        /// </summary>
        private const int FILECHOOSER_RESULTCODE = 1;

        /// <summary>
        /// Pending callback that receives the chosen file. OnActivityResult hands it one result and
        /// then clears it, so a later result with no callback set is ignored.
        /// </summary>
        public IValueCallback mUploadMessage;

        WebView ctrWebView;
        CustomWebViewClient customWebClient;
        /// <summary>
        /// Created on the first back press and reused after that; it is installed only while a back
        /// navigation is running.
        /// </summary>
        ManualWebViewClient manualWebClient;
        /// <summary>
        /// URL of a download that was waiting for storage permission; OnRequestPermissionsResult
        /// replays it and then clears it.
        /// </summary>
        string fileUrl;
        

        private BrowserViewModel Vm => ViewModel;

        #region METHODS

        /// <summary>
        /// Called by the manual client when a back navigation finishes: it puts the normal client
        /// back so that logout and file events fire again, and it stops any further loading.
        /// </summary>
        private void OnNavigationByButtonFinished()
        {
            ctrWebView.SetWebViewClient(customWebClient);
            ctrWebView.StopLoading();
        }

        /// <summary>
        /// The manual client is installed before GoBack so that it, not the normal client, sees the
        /// navigation the back press starts. It stays installed even when there is no history to go
        /// back to.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (manualWebClient == null)
            {
                manualWebClient = new ManualWebViewClient(ProgressIndicator);
                manualWebClient.NavigationByButtonFinished = OnNavigationByButtonFinished;
            }
            ctrWebView.SetWebViewClient(manualWebClient);

            if (ctrWebView.CanGoBack())
            {
                ctrWebView.GoBack();
            }
        }

        public void DisplayContentAfterLogin(string url)
        {
            ctrWebView.LoadUrl(url);
        }

        private void RedirectToLoginView()
        {
            // Runs when the normal client reports that the logout URL was reached.
            CurrentViewModel.RedirectToLoginViewCommand.Execute(null);
        }

        #endregion

        #region BaseActivity

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before binding and before SetupWebView looks up the WebView
            // by id.
            SetContentView(Resource.Layout.BrowserView);

            SetupBinding();
            SetupBackButtonPressedAction();

            ProgressIndicator.IsVisible = true;
            JaltevioAuthorization.AuthorizeUser();
            // The WebView and its clients must exist before DisplayContentAfterLogin loads a URL
            // into it.
            SetupWebView();

            ISharedPreferences preferences = Application.Context.GetSharedPreferences("userPref", FileCreationMode.Private);
            var navigationUrl = preferences.GetString("navigationUrl", string.Empty);
            // The saved URL is cleared as soon as it is read, so it is used for only one launch;
            // an empty or missing value falls back to the fixed login redirect page.
            ISharedPreferencesEditor prefsEditor = preferences.Edit();
            prefsEditor.PutString("navigationUrl", string.Empty);
            prefsEditor.Commit();
            DisplayContentAfterLogin(string.IsNullOrEmpty(navigationUrl) ? "https://secure.housingportal.example/login/Redirect.aspx" : navigationUrl);

            // A builder with nothing set yields a VM policy with no detections, and this policy
            // replaces whatever VM policy was active before.
            var builder = new StrictMode.VmPolicy.Builder();

            StrictMode.SetVmPolicy(builder.Build());
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == FILECHOOSER_RESULTCODE)
            {
                if (null == mUploadMessage)
                    return;

                // A cancelled chooser or one with no data gives the callback null instead of an
                // array.
                Android.Net.Uri[] result = data == null || resultCode != Result.Ok ? null : new Android.Net.Uri[] { data.Data };

                try
                {
                    mUploadMessage.OnReceiveValue(result);
                }
                catch (Exception exp)
                {
                    Galnolio.MvvmCross.Logger.Logger.Instance.Warning("OnActivityResult error: " + exp.Message);
                }

                // The callback is cleared even if it threw, which was only logged.
                mUploadMessage = null;
            }
            // The base handler runs for every request code, including this one.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void SetupWebView()
        {
            customWebClient = new CustomWebViewClient(ProgressIndicator);
            ctrWebView = FindViewById<WebView>(Resource.Id.webView);
            // The normal client reports logout and PDF or office file links through these two
            // hooks.
            customWebClient.LogoutUrlReached += RedirectToLoginView;
            customWebClient.OpenPdfOrOfficeFile = DownloadFileAsync;

            ctrWebView.Settings.JavaScriptEnabled = true;
            // File access is enabled together with JavaScript; the chrome client gets this
            // activity so it can work with it.
            ctrWebView.Settings.AllowFileAccess = true;
            ctrWebView.SetWebViewClient(customWebClient);
            ctrWebView.SetWebChromeClient(new CustomWebChromeClient(this));
        }

        /// <summary>
        /// Looks the MIME type up from the URL's extension, for example "/files/report.pdf" gives
        /// "pdf" and then "application/pdf". The result is null when no extension is found or the
        /// map does not know it, and it is then passed to the view intent as null.
        /// </summary>
        public string GetMimeType(string url)
        {
            string type = null;
            string extension = MimeTypeMap.GetFileExtensionFromUrl(url);
            if (extension != null)
            {
                type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
            }
            return type;
        }

        private async void DownloadFileAsync(string url)
        {
            // Uses the current top activity, not necessarily this one, for the permission check,
            // the content resolver and the FileProvider.
            var currentTopActivity =
                Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            Activity activity = currentTopActivity.Activity;
            Java.IO.File pathFile = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads);
            // On a first request the checker returns false; the url waits in fileUrl until
            // OnRequestPermissionsResult resumes the download.
            if (AndroidPermissionChecker.CheckIfUserGrantPermission(activity, new string[] { Android.Manifest.Permission.WriteExternalStorage }) && !string.IsNullOrEmpty(url))
            {
                var mstream = new MemoryStream();  // memory stream

                if (url.Contains("content://"))
                {
                    using (var fileStream = activity.ContentResolver.OpenInputStream(global::Android.Net.Uri.Parse(url)))
                    {
                        fileStream.CopyTo(mstream);
                    }
                }
                else
                {
                    // Besides the runtime check above, this also requires the manifest grant and
                    // mounted external storage; if either fails, nothing happens.
                    if (activity.PackageManager.CheckPermission(global::Android.Manifest.Permission.WriteExternalStorage, activity.PackageName) == global::Android.Content.PM.Permission.Granted
                            && global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
                    {
                        var cookieManager = CookieManager.Instance;
                        var cookie = cookieManager.GetCookie(url);
                        var uri = new Uri(url);

                        var handler = new HttpClientHandler();
                        // The WebView's session cookie is copied into the HttpClient's cookie
                        // container so that the download request is sent with the same FedAuth
                        // session as the page.
                        string fedAuthCookieValue = ParseFedAuthCookieValue(cookie);
                        handler.CookieContainer.Add(uri, new Cookie("FedAuth", fedAuthCookieValue));
                        HttpClient client = new HttpClient(handler);
                        client.BaseAddress = uri;
                        byte[] byteFile;
                        // A network failure or an error status ends the download here instead of
                        // escaping this async void method; the client is released either way.
                        try
                        {
                            byteFile = await client.GetByteArrayAsync(uri);
                        }
                        catch (Exception exp)
                        {
                            Galnolio.MvvmCross.Logger.Logger.Instance.Warning("DownloadFileAsync error: " + exp.Message);
                            return;
                        }
                        finally
                        {
                            client.Dispose();
                        }
                        // The filename is the last URL segment, URL-decoded, with any directory
                        // part removed. For example ".../Docs/My%20File.pdf" becomes "My
                        // File.pdf", and a URL ending in "/" gives an empty name.
                        var localFilename = System.IO.Path.GetFileName(WebUtility.UrlDecode(CutFilename(url)));

                        string localPath = System.IO.Path.Combine(pathFile.AbsolutePath, localFilename);
                        // The trailing separator stops a sibling folder whose name starts with
                        // "Download" from passing the prefix test.
                        string downloadsRoot = System.IO.Path.GetFullPath(pathFile.AbsolutePath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                        // Empty names and names whose full path resolves outside the Downloads
                        // folder are dropped without writing anything.
                        if (string.IsNullOrEmpty(localFilename)
                            || !System.IO.Path.GetFullPath(localPath).StartsWith(downloadsRoot, StringComparison.Ordinal))
                        {
                            return;
                        }
                        // An existing file with the same name is overwritten.
                        System.IO.File.WriteAllBytes(localPath, byteFile);

                        var file = new Java.IO.File(localPath);
                        if (file.Exists())
                        {
                            Intent intent = new Intent(Intent.ActionView);
                            // The authority is the package name followed by ".FileProvider", and
                            // it must match the provider that the app declares. The read-grant
                            // flag lets the viewer open the content URI.
                            Android.Net.Uri uriPath = global::Android.Support.V4.Content.FileProvider.GetUriForFile(activity, String.Format("{0}.FileProvider", activity.ApplicationContext.PackageName), file);
                            string typ = GetMimeType(localPath);
                            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
                            intent.SetDataAndType(uriPath, typ);

                            // When no app can open the file, StartActivity throws and the store
                            // dialog is shown.
                            try
                            {
                                StartActivity(intent);
                            }
                            catch (ActivityNotFoundException)
                            {
                                var alert = new AlertDialog.Builder(this);
                                alert.SetTitle("No document reader found");
                                alert.SetMessage("Redirect to Google Play?");
                                alert.SetPositiveButton("Redirect", (senderAlert, args) =>
                                {
                                    RedirectToStore(url);
                                    Toast.MakeText(this, "Redirected to Google Play", ToastLength.Short).Show();
                                });

                                alert.SetNegativeButton("No, thanks", (senderAlert, args) =>
                                {
                                    Toast.MakeText(this, string.Format("File '{0}' saved to '{1}' folder.", localFilename, pathFile.AbsolutePath), ToastLength.Short).Show();
                                });

                                Dialog dialog = alert.Create();
                                dialog.Show();
                            }
                        }
                    }
                }
            }
            else
            {
                fileUrl = url;
            }
        }

        private void RedirectToStore(string url)
        {
            PackagesEnum package;
            // Any ".pdf" anywhere in the lowercased URL, including the query, picks the PDF
            // reader.
            if (url.ToLower().Contains(".pdf") == true)
            {
                package = PackagesEnum.AdobeReader;
            }
            else
            {
                package = PackagesEnum.LibreOffice;
            }

            OpenPlayStore(package);
        }

        private string ParseFedAuthCookieValue(string cookie)
        {
            // The cookie header is split on ';', e.g. "a=1; FedAuth=xyz" gives "xyz". A host with
            // no cookie gives null, and so an empty value.
            if (cookie == null)
                return String.Empty;

            var list = cookie.Split(';');

            // Takes every segment that contains "FedAuth" anywhere and uses only the first one.
            var fedAuth = list.Where(item => item.Contains("FedAuth"));

            if (fedAuth.Count() > 0)
            {
                // Trim removes the space left after splitting, for example " FedAuth=xyz" becomes
                // "FedAuth=xyz" and then "xyz".
                return fedAuth.ElementAt(0).Trim(' ').Replace("FedAuth=", String.Empty);
            }

            return String.Empty;
        }

        private string ApplicationType(string url)
        {
            if (url.ToLower().Contains(".pdf"))
                return "application/pdf";
            else if (url.ToLower().Contains(".docx"))
                return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            else if (url.ToLower().Contains(".doc"))
                return "application/msword";
            else if (url.ToLower().Contains(".xlsx"))
                return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            else if (url.ToLower().Contains(".xls"))
                return "application/vnd.ms-excel";
            else if (url.ToLower().Contains(".pptx"))
                return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
            else if (url.ToLower().Contains(".ppt"))
                return "application/vnd.ms-powerpoint";
            else if (url.ToLower().Contains(".ppsx"))
                return "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
            else if (url.ToLower().Contains(".pps"))
                return "application/vnd.ms-powerpoint";
            else if (url.ToLower().Contains(".odt"))
                return "application/vnd.oasis.opendocument.text";
            else if (url.ToLower().Contains(".ods"))
                return "application/vnd.oasis.opendocument.spreadsheet";
            else if (url.ToLower().Contains(".odp"))
                return "application/vnd.oasis.opendocument.presentation";
            else if (url.ToLower().Contains(".sxw"))
                return "application/vnd.sun.xml.writer";
            else if (url.ToLower().Contains(".sxc"))
                return "application/vnd.sun.xml.calc";
            else if (url.ToLower().Contains(".sdp") || url.ToLower().Contains(".sdd"))
                return "application/vnd.stardivision.impress";
            else
                return "text/plain";
        }

        private void OpenPlayStore(PackagesEnum package)
        {
            // The market: scheme opens the store app; if no app handles it, the exception sends
            // the same package id to the store website instead.
            try
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(
                    "market://details?id=" + DocumentReaderPackageName(package))));
            }
            catch (ActivityNotFoundException)
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(
                    "http://play.google.com/store/apps/details?id=" + DocumentReaderPackageName(package))));
            }
        }

        private string DocumentReaderPackageName(PackagesEnum package)
        {
            switch (package)
            {
                case PackagesEnum.AdobeReader:
                    return adobeReaderPackageName;
                case PackagesEnum.LibreOffice:
                    return libreOfficePackageName;
                default:
                    // Only reached for a value outside the two enum members; it yields an empty
                    // package id.
                    return string.Empty;
            }
        }

        private string CutFilename(string url)
        {
            var parts = url.Split('/');

            if (parts.Length > 0)
                return parts[parts.Length - 1];
            else
                return "file.pdf";
        }

        private void SetupBinding()
        {
            var set = this.CreateBindingSet<BrowserActivity, BrowserViewModel>();
            // The progress indicator follows the view model's ProgressView.IsShown; OnCreate then
            // also sets it visible directly.
            set.Bind(ProgressIndicator).For(x => x.IsVisible).To(vm => vm.ProgressView.IsShown);
            set.Apply();
        }

        private void SetupBackButtonPressedAction()
        {
            // Lets the view model hand back-button presses to this activity, which then navigates
            // the WebView's history.
            Vm.BackButtonPressed = OnBackButtonPressed;
        }

        #endregion

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // when permission granted, allow to download file
            if (grantResults.FirstOrDefault() == Android.Content.PM.Permission.Granted && !string.IsNullOrEmpty(fileUrl))
            {
                DownloadFileAsync(fileUrl);
                // Cleared so a later permission result does not start the same download again.
                fileUrl = string.Empty;
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }       
    }
}

using Android.Content;
using Android.Webkit;

namespace TellaVan.Droid
{
    /// <summary>
    /// Answers the page's file inputs: the callback is kept in the activity's mUploadMessage and
    /// the picker is started; BrowserActivity.OnActivityResult hands the picked file back.
    /// </summary>
    public class CustomWebChromeClient : WebChromeClient
    {
        private const int FILECHOOSER_RESULTCODE = 1;

        private readonly BrowserActivity activity;

        public CustomWebChromeClient(BrowserActivity activity)
        {
            this.activity = activity;
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            activity.mUploadMessage = filePathCallback;

            var intent = new Intent(Intent.ActionGetContent);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType("*/*");
            activity.StartActivityForResult(Intent.CreateChooser(intent, "File Chooser"), FILECHOOSER_RESULTCODE);

            return true;
        }
    }
}

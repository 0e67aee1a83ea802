/*
 * Wraps one ProgressDialog made for the given context with a fixed "Loading..." message, and shows
 * or dismisses it as IsVisible is set.
 */
using Android.App;
using Android.Content;

namespace Galnolio.MvvmCross.Core.Droid
{
    /// <summary>
    /// A progress dialog of the activity, shown while IsVisible is true.
    /// </summary>
    public class ProgressIndicator
    {
        private readonly ProgressDialog dialog;
        private bool isVisible;

        public ProgressIndicator(Context context)
        {
            dialog = new ProgressDialog(context);
            dialog.SetMessage("Loading...");
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                // Every set calls Show or Dismiss, even when the value has not changed.
                isVisible = value;
                if (value)
                    dialog.Show();
                else
                    dialog.Dismiss();
            }
        }
    }
}

using Android.OS;
using MvvmCross.Droid.Views;

namespace Galnolio.MvvmCross.Core.Droid
{
    /// <summary>
    /// Activity of a BaseViewModel: it makes the progress indicator on create and passes the
    /// activity's create, resume and pause on to the view model.
    /// </summary>
    public class BaseActivity<TViewModel> : MvxActivity<TViewModel> where TViewModel : BaseViewModel
    {
        public TViewModel CurrentViewModel
        {
            get { return ViewModel; }
        }

        public ProgressIndicator ProgressIndicator { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ProgressIndicator = new ProgressIndicator(this);
            CurrentViewModel.OnCreate();
        }

        protected override void OnResume()
        {
            base.OnResume();
            CurrentViewModel.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            CurrentViewModel.OnSuspend();
        }
    }
}

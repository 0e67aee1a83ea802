/*
 * Runs the login screen and tries a silent sign-in each time the screen comes to the front.
 * OnCreate finds the views, binds the progress indicator and the three error views to the view
 * model, and subscribes to its FormFocusLost and UserAuthorized events. These steps must finish
 * before OnResume, which uses loginEditText. OnResume posts the stored credentials through
 * JaltevioAuthorization.AuthorizeUser. On success it asks the view model to show the browser page;
 * otherwise it hides the progress indicator and focuses the login field.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Galnolio.MvvmCross.Core.Droid;
using MvvmCross.Binding.BindingContext;
using TellaVan.Core.ViewModels;

namespace TellaVan.Droid
{
    [Activity(Label = "LoginView", Theme = "@style/Theme.Main",
    ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = false)]
    public class LoginActivity : BaseActivity<LoginViewModel>
    {
        private EditText loginEditText;
        private EditText passwordEditText;
        private TextView loginIncorrectTextView;
        private ImageView loginIncorrectImage;
        private ImageView passwordIncorrectImage;

        private LoginViewModel Vm => ViewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LoginView);
            ProgressIndicator.IsVisible = true;

            SetupBinding();
            SetupKeyboardBehavior();
            SetupLoginActions();      
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            // AuthorizeUser returns true only when a saved login and password exist and the server
            // answers NoError, so with no saved credentials the form is shown.
            if (JaltevioAuthorization.AuthorizeUser())
            {
                ProgressIndicator.IsVisible = true;
                this.CurrentViewModel.DisplayBrowserPage();
                return;
            }

            ProgressIndicator.IsVisible = false;
            FocusLoginEditView();
        }

        /// <summary>
        /// A touch that no child view consumes reaches the activity and closes the soft keyboard,
        /// whichever of the two fields opened it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(loginEditText.WindowToken,0);
            inputMethodManager.HideSoftInputFromWindow(passwordEditText.WindowToken, 0);
            return base.OnTouchEvent(e);
        }

        private void SetupLoginActions()
        {
            this.CurrentViewModel.FormFocusLost += FocusLoginEditView;
            this.CurrentViewModel.UserAuthorized += UserAuthorized;
        }

        /// <summary>
        /// Handles the view model's UserAuthorized event by running the same server sign-in as
        /// OnResume and returning its result.
        /// </summary>
        private bool UserAuthorized()
        {
            if (JaltevioAuthorization.AuthorizeUser())
            {
                return true;
            }
            return false;
        }

        private void FocusLoginEditView()
        {
            loginEditText.RequestFocus();
        }

        private void SetupKeyboardBehavior()
        {
            // FocusLoginEditView and OnTouchEvent dereference these two fields.
            loginEditText = FindViewById<EditText>(Resource.Id.loginEditText);
            passwordEditText = FindViewById<EditText>(Resource.Id.passwordEditText);

            // Any edit clears the error flag, and the bindings turn that into hidden error text
            // and icons.
            loginEditText.TextChanged += (sender, e) => { Vm.IsLoginIncorrectVisible = false; };
            passwordEditText.TextChanged += (sender, e) => { Vm.IsLoginIncorrectVisible = false; };
        }

        private void SetupBinding()
        {
            loginIncorrectImage = FindViewById<ImageView>(Resource.Id.loginIncorrectImage);
            passwordIncorrectImage = FindViewById<ImageView>(Resource.Id.passwordIncorrectImage);
            loginIncorrectTextView = FindViewById<TextView>(Resource.Id.loginIncorrectTextView);

            var activitySet = this.CreateBindingSet<LoginActivity, LoginViewModel>();
            activitySet.Bind(ProgressIndicator).For(x => x.IsVisible).To(vm => vm.ProgressView.IsShown);
            // The converter maps false to Invisible, so hidden error views keep their place in the
            // layout.
            activitySet.Bind(loginIncorrectTextView).For(x => x.Visibility).To(vm => vm.IsLoginIncorrectVisible).WithConversion(new BoolToVisibilityConverter());
            activitySet.Bind(loginIncorrectImage).For(x => x.Visibility).To(vm => vm.IsLoginIncorrectVisible).WithConversion(new BoolToVisibilityConverter());
            activitySet.Bind(passwordIncorrectImage).For(x => x.Visibility).To(vm => vm.IsLoginIncorrectVisible).WithConversion(new BoolToVisibilityConverter());
            activitySet.Apply();
        }
    }
}

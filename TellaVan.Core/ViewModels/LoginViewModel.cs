/*
 * View model for the login form. Entered credentials are saved to settings and then checked
 * through the UserAuthorized event. On success the browser screen opens and the notification hub
 * is registered. On failure an error flag is raised. Both paths clear the form fields. They differ
 * in what stays stored: a success keeps the credentials, while a failure overwrites them with
 * empty strings.
 */
using System;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Galnolio.MvvmCross.Core;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.WebBrowser;

namespace TellaVan.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private bool isLoginIncorrectVisible;
        private string login = string.Empty;
        private string password = string.Empty;

        public string Login
        {
            get { return login; }
            set { login = value; RaisePropertyChanged(() => Login); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; RaisePropertyChanged(() => Password); }
        }

        public bool IsLoginIncorrectVisible
        {
            get { return isLoginIncorrectVisible; }
            set { isLoginIncorrectVisible = value; RaisePropertyChanged(() => IsLoginIncorrectVisible); }
        }

        public Action FormFocusLost;
        /// <summary>
        /// The handler decides whether the entered credentials are accepted, and the command
        /// branches on its result.
        /// </summary>
        public delegate bool AuthorizeUser();
        public event AuthorizeUser UserAuthorized;

        public ICommand LoginCommand { get { return new MvxCommand(OnLoginCommand); } }
        public ICommand ResetPasswordCommand { get { return new MvxCommand(OnResetPasswordCommand); } }

        public override void Start()
        {
            base.Start();

            ProgressView.IsShown = true;
            IsLoginIncorrectVisible = false;
        }

        public void DisplayBrowserPage()
        {
            ProgressView.IsShown = true;

            ShowViewModel<BrowserViewModel>();

            Mvx.Resolve<INotificationHub>().Register();
        }

        private void OnLoginCommand()
        {
            ProgressView.IsShown = true;

            // An empty field shows the error, calls FormFocusLost and hides progress without
            // touching settings or calling UserAuthorized.
            if (Login == string.Empty || Password == string.Empty)
            {
                IsLoginIncorrectVisible = true;

                if (FormFocusLost != null)
                {
                    FormFocusLost();
                }
                ProgressView.IsShown = false;

                return;
            }

            Login = Login.Trim();
            // The trimmed credentials are stored before UserAuthorized is invoked.
            WriteSettings();

            if (UserAuthorized())
            {
                // This second write happens before ClearLoginData empties the fields, so the
                // stored credentials outlive the cleared form.
                WriteSettings();
                IsLoginIncorrectVisible = false;
                DisplayBrowserPage();
                ClearLoginData();
            }
            else
            {
                // Clearing runs first, so the write that follows stores empty login and password
                // values. ClearLoginData resets the error flag, so it is set again afterwards.
                ClearLoginData();
                WriteSettings();
                IsLoginIncorrectVisible = true;
                ProgressView.IsShown = false;
            }
        }

        private void ClearLoginData()
        {
            Login = string.Empty;
            Password = string.Empty;
            // Also calls FormFocusLost, so the view is notified on both success and failure.
            IsLoginIncorrectVisible = false;

            if (FormFocusLost != null)
            {
                FormFocusLost();
            }
        }

        private void WriteSettings()
        {
            var settings = Mvx.Resolve<ISettings>();
            // Uses the same keys that BrowserViewModel deletes on redirect.
            settings.AddOrUpdateValue("login", Login);
            settings.AddOrUpdateValue("password", Password);
        }

        private void OnResetPasswordCommand()
        {
            ProgressView.IsShown = true;

            IsLoginIncorrectVisible = false;

            Mvx.Resolve<IMvxWebBrowserTask>().ShowWebPage("https://www.portal.example/unohtuiko-salasana/");

            ProgressView.IsShown = false;
        }
    }
}

/*
 * View model for the browser screen. LoginViewModel opens it and registers the notification hub.
 * Its redirect command undoes that login by deleting stored credentials, unregistering the hub and
 * closing itself.
 */
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Galnolio.MvvmCross.Core;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Windows.Input;

namespace TellaVan.Core.ViewModels
{
    public class BrowserViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the view; OnBackCommand skips it while it is null.
        /// </summary>
        public Action BackButtonPressed;

        public ICommand BackCommand { get { return new MvxCommand(OnBackCommand); } }
        public ICommand RedirectToLoginViewCommand { get { return new MvxCommand(OnRedirectToLoginViewCommand); } }

        public override void Start()
        {
            base.Start();

            // The progress view stays shown until the redirect command hides it.
            ProgressView.Show();
        }

        private void OnBackCommand()
        {
            if (BackButtonPressed != null)
            {
                BackButtonPressed();
            }
        }

        private void OnRedirectToLoginViewCommand()
        {
            var settings = Mvx.Resolve<ISettings>();
            // Removes the credentials that LoginViewModel.WriteSettings stored.
            settings.DeleteValue("login");
            settings.DeleteValue("password");

            Mvx.Resolve<INotificationHub>().UnRegister();

            Close(this);
            // The progress view is hidden only after the view model has been closed.
            ProgressView.Hide();
        }
    }
}

/*
 * Bindable shown/hidden state for popups; setting IsShown raises PropertyChanged on every
 * assignment, even when the value does not change.
 */
using MvvmCross.Core.ViewModels;
using System.Linq.Expressions;

namespace Galnolio.MvvmCross.Core
{
    public class BasePopupViewModel : MvxNotifyPropertyChanged
    {
        private bool isShown;

        public BasePopupViewModel()
        {
        }

        public bool IsShown
        {
            get
            {
                return isShown;
            }
            set
            {
                isShown = value;
                RaisePropertyChanged(() => IsShown);
            }
        }
    }
}

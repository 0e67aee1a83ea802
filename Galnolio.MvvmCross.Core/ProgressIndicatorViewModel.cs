/*
 * Progress indicator for binding: Show and Hide only set the inherited IsShown flag, which
 * notifies listeners on each call.
 */
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;

namespace Galnolio.MvvmCross.Core
{
    public class ProgressIndicatorViewModel: BasePopupViewModel, IProgressIndicator
	{
        public ProgressIndicatorViewModel() : base() { }

        public void Show()
        {
            IsShown = true;
        }

        public void Hide()
        {
            IsShown = false;
        }
	}
}

/*
 * Contract for showing and hiding a progress indicator; ProgressIndicatorViewModel implements it.
 */
namespace Galnolio.MvvmCross.Core
{
    public interface IProgressIndicator
    {
        void Show();
        void Hide();
    }
}

/*
 * Contract for a text binder whose active language can be read and switched.
 */
using MvvmCross.Localization;

namespace Galnolio.MvvmCross.TranslatePlugin
{
    public interface ITranslatePlugin : IMvxLanguageBinder
    {
        string CurrentLanguage { get; }
        void ChangeLanguage(string language);
    }

}

/*
 * MvvmCross plugin loader that takes a configuration, builds one TranslatePlugin from it and
 * registers that instance as the ITranslatePlugin singleton. Configure must run before
 * EnsureLoaded, which reads the stored configuration.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Platform;

namespace Galnolio.MvvmCross.TranslatePlugin
{
    public class TranslatePluginLoader : IMvxConfigurablePluginLoader
    {
        public static readonly TranslatePluginLoader Instance = new TranslatePluginLoader();

        private TranslatePluginConfiguration configuration;

        public void Configure(IMvxPluginConfiguration configuration)
        {
            // A configuration of any other type leaves this field null.
            this.configuration = configuration as TranslatePluginConfiguration;
        }

        public void EnsureLoaded()
        {
            TranslatePlugin plugin;
            // A non-null assembly name outranks Path; DefaultLanguage only chooses the constructor
            // that replaces the "en" default.
            if (configuration.DefaultNamespace != null && configuration.DefaultLanguage != null)
            {
                plugin = new TranslatePlugin(configuration.DefaultNamespace, configuration.DefaultLanguage);
            }
            else if (configuration.DefaultNamespace != null)
            {
                plugin = new TranslatePlugin(configuration.DefaultNamespace);
            }
            else if (configuration.DefaultLanguage != null)
            {
                plugin = new TranslatePlugin(configuration.Path, configuration.DefaultLanguage);
            }
            else
            {
                plugin = new TranslatePlugin(configuration.Path);
            }

            Mvx.RegisterSingleton<ITranslatePlugin>(plugin);
        }
    }
}

/*
 * Settings the loader reads to build the plugin: an assembly name for embedded strings, a
 * directory path and a default language.
 */
using System.Reflection;
using MvvmCross.Platform.Plugins;

namespace Galnolio.MvvmCross.TranslatePlugin
{
    public class TranslatePluginConfiguration : IMvxPluginConfiguration
    {

        public TranslatePluginConfiguration()
        {
        }

        public AssemblyName DefaultNamespace { get; set; }
        public string Path { get; set; }
        public string DefaultLanguage { get; set; }

    }

}

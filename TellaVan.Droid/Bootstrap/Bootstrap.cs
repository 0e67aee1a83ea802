/*
 * Registers MvvmCross plugins for Android: each empty class derives from MvxPluginBootstrapAction
 * with one plugin loader type, so the file, JSON, settings, web browser and email plugins get
 * loaded at startup.
 */
using Galnolio.DataAccess.Droid;
using MvvmCross.Platform.Plugins;

namespace TellaVan.Droid.Bootstrap
{
    public class FilePluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.File.PluginLoader>
    {
    }

    public class JsonPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Json.PluginLoader> { }
    public class SettingsPluginBootstrap : MvxPluginBootstrapAction<Cheesebaron.MvxPlugins.Settings.PluginLoader> { }
    public class WebBrowserPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.WebBrowser.PluginLoader> { }
    public class EmailPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Email.PluginLoader> { }
}

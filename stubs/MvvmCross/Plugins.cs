// Stand-in for MvvmCross 5's localization contract and its File, Json, WebBrowser and Email
// plugins, and for Cheesebaron.MvxPlugins.Settings: each plugin's loader registers its service
// in Mvx or loads the platform's part of it; the file store and the settings use the app's
// data folder.
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MvvmCross.Localization
{
    public interface IMvxLanguageBinder
    {
        string GetText(string key);

        string GetText(string key, params object[] args);
    }
}

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        bool Exists(string path);

        bool TryReadTextFile(string path, out string contents);
    }

    /// <summary>
    /// Relative paths are taken from the app's data folder.
    /// </summary>
    public class MvxFileStore : IMvxFileStore
    {
        private static string FullPath(string path)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(FullPath(path));
        }

        public bool TryReadTextFile(string path, out string contents)
        {
            contents = Exists(path) ? System.IO.File.ReadAllText(FullPath(path)) : null;
            return contents != null;
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            // Registers a portable store directly from this loader, while MvvmCross's File plugin
            // loader loads the platform's part, which then registers the Android file store.
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
        }
    }
}

namespace MvvmCross.Plugins.Json
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            // Loads a platform part, while MvvmCross's Json plugin loader registers its Json.NET
            // converter in Mvx itself, with no platform part.
            MvxPlatformPlugins.LoadAdaption(GetType());
        }
    }
}

namespace MvvmCross.Plugins.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            MvxPlatformPlugins.LoadAdaption(GetType());
        }
    }
}

namespace MvvmCross.Plugins.Email
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            MvxPlatformPlugins.LoadAdaption(GetType());
        }
    }
}

namespace Cheesebaron.MvxPlugins.Settings.Interfaces
{
    public interface ISettings
    {
        T GetValue<T>(string key, T defaultValue = default(T), bool roaming = false);

        bool AddOrUpdateValue<T>(string key, T value = default(T), bool roaming = false);

        bool DeleteValue(string key, bool roaming = false);
    }
}

namespace Cheesebaron.MvxPlugins.Settings.Plugin
{
    /// <summary>
    /// Settings kept as one JSON file in the app's data folder, read and written on each call.
    /// </summary>
    public class Settings : Interfaces.ISettings
    {
        private readonly object gate = new object();

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json"); }
        }

        private static JObject Read()
        {
            return System.IO.File.Exists(FilePath) ? JObject.Parse(System.IO.File.ReadAllText(FilePath)) : new JObject();
        }

        public T GetValue<T>(string key, T defaultValue = default(T), bool roaming = false)
        {
            lock (gate)
            {
                var token = Read()[key];
                return token == null ? defaultValue : token.ToObject<T>();
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value = default(T), bool roaming = false)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                System.IO.File.WriteAllText(FilePath, values.ToString());
                return true;
            }
        }

        public bool DeleteValue(string key, bool roaming = false)
        {
            lock (gate)
            {
                var values = Read();
                var removed = values.Remove(key);
                System.IO.File.WriteAllText(FilePath, values.ToString());
                return removed;
            }
        }
    }
}

namespace Cheesebaron.MvxPlugins.Settings
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<Interfaces.ISettings>(new Plugin.Settings());
        }
    }
}

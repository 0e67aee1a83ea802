// Stand-in for MvvmCross 5's portable platform parts (MvvmCross.Platform.*): the IoC container
// behind Mvx, the main-thread dispatcher contract, trace, plugin loading and value converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        public static TService Resolve<TService>() where TService : class
        {
            return (TService)MvxSimpleIoCContainer.Instance.Resolve(typeof(TService));
        }

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            MvxSimpleIoCContainer.Instance.Register(typeof(TInterface), () => IocConstruct(typeof(TType)));
        }

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.Register(typeof(TInterface), constructor);
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.Register(typeof(TInterface), () => instance);
        }

        /// <summary>
        /// Only a public parameterless constructor is used, so a type whose constructor takes
        /// services fails here, whereas MvvmCross's IocConstruct resolves constructor parameters
        /// from the container.
        /// </summary>
        public static object IocConstruct(Type type)
        {
            return Activator.CreateInstance(type);
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix)
        {
            return types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));
        }

        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));
        }

        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> services)
        {
            foreach (var service in services)
            {
                var implementation = service.Key;
                var lazy = new Lazy<object>(() => Mvx.IocConstruct(implementation));
                foreach (var serviceInterface in service.Value)
                    MvxSimpleIoCContainer.Instance.Register(serviceInterface, () => lazy.Value);
            }
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// Maps a service type to the function that makes it; Initialize starts an empty container.
    /// </summary>
    public class MvxSimpleIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();

        public static MvxSimpleIoCContainer Instance { get; private set; } = new MvxSimpleIoCContainer();

        public static MvxSimpleIoCContainer Initialize()
        {
            return Instance = new MvxSimpleIoCContainer();
        }

        public void Register(Type type, Func<object> constructor)
        {
            lock (resolvers)
                resolvers[type] = constructor;
        }

        public object Resolve(Type type)
        {
            Func<object> constructor;
            lock (resolvers)
            {
                if (!resolvers.TryGetValue(type, out constructor))
                    throw new InvalidOperationException("Failed to resolve type " + type.FullName);
            }
            return constructor();
        }
    }

    public class MvxPropertyInjector
    {
    }
}

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }
}

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPluginConfiguration
    {
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxConfigurablePluginLoader : IMvxPluginLoader
    {
        void Configure(IMvxPluginConfiguration configuration);
    }

    /// <summary>
    /// A platform's part of a plugin: the type "&lt;plugin namespace&gt;.&lt;Suffix&gt;.Plugin".
    /// </summary>
    public interface IMvxPlugin
    {
        void Load();
    }

    public static class MvxPlatformPlugins
    {
        public static string Suffix { get; set; }

        public static void LoadAdaption(Type loaderType)
        {
            var name = loaderType.Namespace + "." + Suffix + ".Plugin";
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type != null)
                ((IMvxPlugin)Activator.CreateInstance(type)).Load();
        }
    }

    public interface IMvxBootstrapAction
    {
        void Run();
    }

    /// <summary>
    /// Loads the plugin whose loader is TLoader, through the loader's static Instance field.
    /// </summary>
    public class MvxPluginBootstrapAction<TLoader> : IMvxBootstrapAction where TLoader : IMvxPluginLoader
    {
        public virtual void Run()
        {
            var field = typeof(TLoader).GetField("Instance", BindingFlags.Public | BindingFlags.Static);
            var loader = field != null ? (TLoader)field.GetValue(null) : Activator.CreateInstance<TLoader>();
            loader.EnsureLoaded();
        }
    }
}

namespace MvvmCross.Platform.Converters
{
    /// <summary>
    /// Only Convert is declared here; MvvmCross's IMvxValueConverter also has ConvertBack.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TFrom)value, targetType, parameter, culture);
        }

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.Platform.UI
{
    /// <summary>
    /// Only here so that the namespace that the app imports exists.
    /// </summary>
    public struct MvxColor
    {
    }
}

// Stand-in for MvvmCross 5's Android parts (MvvmCross.Droid.*, MvvmCross.Platform.Droid.*, the
// WebBrowser plugin's Android part): the setup run by the splash screen, activities bound to view
// models, MvxBind in layouts, the view presenter and the current top activity.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Platform.Droid
{
    /// <summary>
    /// Only here so that the namespace that the app imports exists.
    /// </summary>
    public class MvxAndroidGlobals
    {
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Droid.Platform
{
    /// <summary>
    /// Runs the app's setup: first chance, platform services, the plugin bootstrap actions of the
    /// app's assembly, the app and its Initialize, last chance.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; private set; }

        public void Initialize()
        {
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxTrace>(CreateDebugTrace());
            InitializeFirstChance();
            InitializePlatformServices();
            foreach (var type in GetType().Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IMvxBootstrapAction).IsAssignableFrom(t)))
                ((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();
            var app = CreateApp();
            Mvx.RegisterSingleton(app);
            app.Initialize();
            InitializeLastChance();
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxTrace CreateDebugTrace();

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializePlatformServices()
        {
            MvxPlatformPlugins.Suffix = "Droid";
            var dispatcher = new MvxAndroidViewDispatcher();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(dispatcher);
        }

        protected virtual void InitializeLastChance()
        {
        }
    }
}

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
    }

    /// <summary>
    /// The view model comes from the request that started the activity; SetContentView binds
    /// the layout's MvxBind attributes to it.
    /// </summary>
    public class MvxActivity<TViewModel> : Activity, IMvxAndroidView where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; }

        public object DataContext
        {
            get { return ViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var request = Intent?.Request as MvxViewModelRequest;
            // Only the view model type is taken from the request here. No parameters are passed
            // and no Init runs before Start, unlike MvvmCross, which calls Init with the request's
            // parameters first.
            ViewModel = (TViewModel)Mvx.IocConstruct(request?.ViewModelType ?? typeof(TViewModel));
            ViewModel.Start();
        }

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            foreach (var view in ContentView.All())
                foreach (var description in (view.Bindings ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    Bind(view, description.Trim().Split(' '));
        }

        private void Bind(View view, string[] description)
        {
            // A description here is only "Target Path" split on spaces. Converters, modes and the
            // rest of the MvvmCross binding syntax are not parsed, and only an EditText's Text
            // flows back to the view model.
            var target = description[0];
            if (target == "Click")
            {
                var command = new MvxPathBinding(ViewModel, description[1], null);
                view.Click += (s, e) => ((ICommand)command.Value)?.Execute(null);
                return;
            }
            var property = view.GetType().GetProperty(target);
            var binding = new MvxPathBinding(ViewModel, description[1], value => property.SetValue(view, value));
            var edit = view as EditText;
            if (edit != null && target == "Text")
                edit.TextChanged += (s, e) => binding.SetSourceValue(edit.Text);
        }
    }

    public class MvxSplashScreenActivity : Activity
    {
        private readonly int resourceId;

        public MvxSplashScreenActivity(int resourceId)
        {
            this.resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(resourceId);
            Phone.Current.RunSetup(ApplicationContext);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }

    /// <summary>
    /// Shows a view model in the activity whose MvxActivity type argument it is, and finishes
    /// the activity of a view model that a close hint names.
    /// </summary>
    internal class MvxAndroidViewDispatcher : IMvxViewDispatcher, IMvxAndroidCurrentTopActivity
    {
        public Activity Activity
        {
            get { return Phone.Current.Top; }
        }

        public bool RequestMainThreadAction(Action action)
        {
            Phone.Current.RunOnUiThread(action);
            return true;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            var view = Phone.Current.App.GetTypes().FirstOrDefault(t => ViewModelOf(t) == request.ViewModelType);
            if (view == null)
                throw new InvalidOperationException("No view for " + request.ViewModelType);
            return RequestMainThreadAction(() => Phone.Current.StartActivity(new Intent(Application.Context, view) { Request = request }, Activity, -1));
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            // Only close hints are handled here, and any other hint gives false, unlike MvvmCross,
            // whose presenter can take handlers for other hints.
            var close = hint as MvxClosePresentationHint;
            return close != null && RequestMainThreadAction(() =>
                Phone.Current.Activities.OfType<IMvxAndroidView>().Where(a => a.DataContext == close.ViewModelToClose)
                    .Cast<Activity>().ToList().ForEach(a => a.Finish()));
        }

        private static Type ViewModelOf(Type view)
        {
            for (var type = view; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(MvxActivity<>))
                    return type.GetGenericArguments()[0];
            return null;
        }
    }
}

namespace MvvmCross.Plugins.WebBrowser.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());
        }
    }

    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        public void ShowWebPage(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}

/*
 * Base view model that adds a lazily created progress indicator, empty lifecycle hooks, thread
 * helpers and navigation helpers. The Close overloads wrap the target types and tab ids in a
 * BackToViewModelHint and pass it to ChangePresentation for the presenter to act on. The
 * GalnolioShowViewModel overloads all funnel into one of two core methods. These put the modal,
 * restore and optional tab-path flags into the presentation bundle, under keys made from
 * NavigationFlag numbers, before calling the framework's ShowViewModel.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Core.Platform;
using System.Linq;
using System.Collections.Generic;

namespace Galnolio.MvvmCross.Core
{
    public class BaseViewModel : MvxViewModel
    {
        private ProgressIndicatorViewModel progressView;

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Created on first read and the same instance returned afterwards, so bindings and code
        /// that call Show or Hide share one indicator state.
        /// </summary>
        public ProgressIndicatorViewModel ProgressView
        {
            get
            {
                if (progressView == null)
                    progressView = new ProgressIndicatorViewModel();

                return progressView;
            }
        }

        /// <summary>
        /// OnResume, OnCreate and OnSuspend do nothing in the base; subclasses override whichever
        /// they need.
        /// </summary>
        public virtual void OnResume()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnSuspend()
        {
        }

        #region Multithreading

        /// <summary>
        /// Run function in async assync thread
        /// </summary>
        /// <param name="action">Function for running asynchroniously</param>
        /// <typeparam name="T">Returning type</typeparam>
        protected Task<T> RunInAsync<T>(Func<T> action)
        {
            // Task.Run schedules the delegate on the thread pool; an exception it throws is stored
            // in the returned task rather than raised here, and surfaces only when the task is
            // awaited or inspected.
            return Task.Run(action);
        }

        /// <summary>
        /// Run method in async assync thread
        /// </summary>
        /// <param name="action">Method for running asynchroniously</param>
        protected Task RunInAsync(Action action)
        {
            return Task.Run(action);
        }

        /// <summary>
        /// Run actioin on UI thread
        /// </summary>
        /// <param name="action">Method that need to be run on Main thread</param>
        protected void RunOnMainThread(Action action)
        {
            // The dispatcher is looked up in the Mvx IoC container on every call, so
            // IMvxMainThreadDispatcher must be registered before this runs, or resolution fails.
            IMvxMainThreadDispatcher dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            dispatcher.RequestMainThreadAction(action);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Each Close overload only builds a BackToViewModelHint from its arguments and sends it
        /// through ChangePresentation; the presenter decides what closing means. Generic forms use
        /// typeof(T) as the view model to close.
        /// </summary>
        protected void Close<T>(bool modal = false)
        {
            ChangePresentation(new BackToViewModelHint(typeof(T), modal));
        }

        protected void Close(Type typeViewModel, bool modal = false)
        {
            ChangePresentation(new BackToViewModelHint(typeViewModel, modal));
        }

        protected void Close<T>(Type toViewModel, bool modal = false)
        {
            ChangePresentation(new BackToViewModelHint(typeof(T), toViewModel, modal));
        }

        protected void Close(Type typeViewModel, Type toViewModel, bool modal = false)
        {
            ChangePresentation(new BackToViewModelHint(typeViewModel, toViewModel, modal));
        }

        /// <summary>
        /// Tab-path forms always leave LikeModal false because the hint's tab constructors fix it;
        /// Close&lt;T&gt;(2, 5) yields TabsObject.TabId "2_5".
        /// </summary>
        protected void Close<T>(params int[] tabIds)
        {
            ChangePresentation(new BackToViewModelHint(typeof(T), tabIds));
        }

        protected void Close(Type typeViewModel, params int[] tabIds)
        {
            ChangePresentation(new BackToViewModelHint(typeViewModel, tabIds));
        }

        protected void Close<T>(Type toViewModel, params int[] tabIds)
        {
            ChangePresentation(new BackToViewModelHint(typeof(T), toViewModel, tabIds));
        }

        protected void Close(Type typeViewModel, Type toViewModel, params int[] tabIds)
        {
            ChangePresentation(new BackToViewModelHint(typeViewModel, toViewModel, tabIds));
        }

        /// <summary>
        /// Core path without tab ids: the caller's presentation object is flattened to a string
        /// dictionary, or an empty one is used, and the two flags are appended.
        /// </summary>
        protected void GalnolioShowViewModel(Type viewModelType, object parameterBundle,
                                      object presentationBundle, MvxRequestedBy requestedBy = null,
                                      bool canRestor = false, bool likeModal = false)
        {
            IDictionary<string, string> bundle;
            if (presentationBundle != null)
            {
                bundle = presentationBundle.ToSimplePropertyDictionary();
            }
            else
            {
                bundle = new Dictionary<string, string>();
            }
            // Keys are the flag numbers as text and values are bool.ToString output, e.g.
            // likeModal true and canRestor false give {"1":"True", "2":"False"}.
            bundle.Add(((int)NavigationFlag.LikeModal).ToString(), likeModal.ToString());
            bundle.Add(((int)NavigationFlag.CanRestore).ToString(), canRestor.ToString());
            var navBundle = new MvxBundle(bundle);
            // Calls the base ShowViewModel explicitly, with the built MvxBundle as the
            // presentation bundle and parameterBundle passed through unchanged.
            base.ShowViewModel(viewModelType, parameterBundle, navBundle, requestedBy);
        }

        protected void GalnolioShowViewModel(Type viewModelType, object parameterBundle, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            // The (int[])null cast makes overload resolution pick the Type, object, int[] overload
            // over the one taking a presentation object, so this path ends in the tab-aware core
            // method with no presentation bundle and no tab id.
            GalnolioShowViewModel(viewModelType, parameterBundle, (int[])null, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel(Type viewModelType, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(viewModelType, null, (int[])null, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(object parameterBundle, object presentationBundle, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), parameterBundle, presentationBundle, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(object parameterBundle, MvxRequestedBy requestedBy = null,
                                               bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), parameterBundle, (int[])null, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(MvxRequestedBy requestedBy = null,
                                               bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), null, (int[])null, requestedBy, canRestor, likeModal);
        }

        /// <summary>
        /// Tab-aware core path; it repeats the dictionary setup of the other core method and adds
        /// the tab path when ids is given.
        /// </summary>
        protected void GalnolioShowViewModel(Type viewModelType, object parameterBundle, object presentationBundle, int[] ids, MvxRequestedBy requestedBy = null,
                                           bool canRestor = false, bool likeModal = false)
        {
            IDictionary<string, string> bundle;
            if (presentationBundle != null)
            {
                bundle = presentationBundle.ToSimplePropertyDictionary();
            }
            else
            {
                bundle = new Dictionary<string, string>();
            }
            string tabId = null;
            if (ids != null)
            {
                // The ids are joined with TabsObject.SEPARATOR so the value has the format
                // TabsObject parses, e.g. {2, 5} becomes "2_5".
                tabId = string.Join((TabsObject.SEPARATOR).ToString(), ids);
            }
            bundle.Add(((int)NavigationFlag.LikeModal).ToString(), likeModal.ToString());
            bundle.Add(((int)NavigationFlag.CanRestore).ToString(), canRestor.ToString());
            // Only null ids skip the key; an empty array joins to an empty string, which is not
            // null, so key "3" is still added with an empty value.
            if (tabId != default(string))
                bundle.Add(((int)NavigationFlag.TabId).ToString(), tabId);
            var navBundle = new MvxBundle(bundle);
            base.ShowViewModel(viewModelType, parameterBundle, navBundle, requestedBy);
        }

        protected void GalnolioShowViewModel(Type viewModelType, object parameterBundle, int[] ids, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            // Passing null positionally for presentationBundle selects the seven-parameter core
            // method above.
            GalnolioShowViewModel(viewModelType, parameterBundle, null, ids, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel(Type viewModelType, int[] ids, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(viewModelType, null, null, ids, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(object parameterBundle, object presentationBundle, int[] ids, MvxRequestedBy requestedBy = null,
                                            bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), parameterBundle, presentationBundle, ids, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(object parameterBundle, int[] ids, MvxRequestedBy requestedBy = null,
                                               bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), parameterBundle, null, ids, requestedBy, canRestor, likeModal);
        }

        protected void GalnolioShowViewModel<T>(int[] ids, MvxRequestedBy requestedBy = null,
                                               bool canRestor = false, bool likeModal = false)
        {
            GalnolioShowViewModel(typeof(T), null, null, ids, requestedBy, canRestor, likeModal);
        }

        #endregion
    }
}

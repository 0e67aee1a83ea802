/*
 * Presentation hint that names a view model type to close, plus an optional view model to return
 * to, a modal flag or a tab path. BaseViewModel's Close methods create it and pass it to
 * ChangePresentation.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Galnolio.MvvmCross.Core
{
    public class BackToViewModelHint : MvxPresentationHint
    {
        public BackToViewModelHint(Type viewmodelToClose, bool likeModal = false)
        {
            this.ViewModelToClose = viewmodelToClose;
            this.LikeModal = likeModal;
        }

        public BackToViewModelHint(Type viewmodelToClose, Type toViewModel, bool likeModal = false)
            : this(viewmodelToClose, likeModal)
        {
            this.ToViewModel = toViewModel;
        }

        /// <summary>
        /// The tab constructors always pass likeModal false and store the ids as an
        /// underscore-joined TabsObject path.
        /// </summary>
        public BackToViewModelHint(Type viewmodelToClose, params int[] tabsIndex)
            : this(viewmodelToClose, false)
        {
            this.TabsObject = new TabsObject(tabsIndex);
        }

        public BackToViewModelHint(Type viewmodelToClose, Type toViewModel, params int[] tabsIndex)
            : this(viewmodelToClose, toViewModel, false)
        {
            this.TabsObject = new TabsObject(tabsIndex);
        }

        public Type ToViewModel { get; private set; }

        public Type ViewModelToClose { get; private set; }

        public bool LikeModal { get; private set; }

        /// <summary>
        /// Unlike the other properties, it has a public setter, and it stays null unless a tab
        /// constructor ran.
        /// </summary>
        public TabsObject TabsObject { get; set; }
    }
}

namespace Galnolio.MvvmCross.Core
{
    /// <summary>
    /// Navigation flag.
    /// </summary>
    public enum NavigationFlag
    {
        /// <summary>
        /// Shows the like modal.
        /// </summary>
        LikeModal = 1,
        /// <summary>
        /// Determine if it should be stored in history.
        /// </summary>
        CanRestore = 2,
        /// <summary>
        /// And id of owner Tab.
        /// </summary>
        TabId = 3
    }
}

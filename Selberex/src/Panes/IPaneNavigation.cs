namespace Selberex.Panes
{
    /// <summary>
    /// Lifecycle hooks for panes shown in the main area.
    /// </summary>
    interface IPaneNavigation
    {
        /// <summary>
        /// Will be called when the pane enters foreground
        /// </summary>
        void DidShow();

        /// <summary>
        /// Will be called before the pane leaves foreground
        /// </summary>
        void WillNavigateAway();
    }
}

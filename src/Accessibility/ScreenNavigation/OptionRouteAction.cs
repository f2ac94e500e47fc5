namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// What the controls page does on open: speak the focused route, do nothing, or move focus to
    /// the first usable route.
    /// </summary>
    internal enum OptionRouteAction
    {
        AnnounceCurrentRoute,
        NoRoute,
        FocusFallbackRoute
    }
}

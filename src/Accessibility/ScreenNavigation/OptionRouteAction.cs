namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// What the controls page does on open: speak the focused route, do nothing, or move focus to
    /// the first usable route. BoolChoiceResolver names the same values T.A, T.a and T.B.
    /// </summary>
    internal enum OptionRouteAction
    {
        AnnounceCurrentRoute,
        NoRoute,
        FocusFallbackRoute,
        A = AnnounceCurrentRoute,
        a = NoRoute,
        B = FocusFallbackRoute
    }
}

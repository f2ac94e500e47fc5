namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Outcome of the options tab checks (FocusStateResolver2, SelectionStateResolver): the first
    /// failing check, or SelectTarget. SelectionStateResolver names the same values r.A to r.C.
    /// </summary>
    internal enum OptionsMenuTabKind
    {
        MenuNotRegistered,
        TabNotSelected,
        PageNotShown,
        NoTarget,
        SelectTarget,
        A = MenuNotRegistered,
        a = TabNotSelected,
        B = PageNotShown,
        b = NoTarget,
        C = SelectTarget
    }
}

namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Outcome of the options tab checks (GameplayFocusStateResolver, SelectionStateResolver): the first
    /// failing check, or SelectTarget.
    /// </summary>
    internal enum OptionsMenuTabKind
    {
        MenuNotRegistered,
        TabNotSelected,
        PageNotShown,
        NoTarget,
        SelectTarget
    }
}

namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Outcome of FocusStateResolver for the controls tab: the first failing check, or
    /// SelectableAvailable when every check passes.
    /// </summary>
    internal enum OptionGroupStep
    {
        UntrackedByOpenedEvent,
        LeaveTrackedTab,
        NoAccessibleControls,
        ButtonFocused,
        SelectableAvailable
    }
}

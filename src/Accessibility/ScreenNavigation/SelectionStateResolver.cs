namespace Accessibility.ScreenNavigation
{
    internal static class SelectionStateResolver
    {
        /// <summary>
        /// Flags are checked in argument order and the first false one decides the state; all true
        /// gives SelectTarget.
        /// </summary>
        internal static OptionsMenuTabKind ResolveSelectionState(bool menuOpen, bool tabSelected, bool pageActive, bool hasTarget)
        {
            if (!menuOpen)
            {
                return OptionsMenuTabKind.MenuNotRegistered;
            }

            if (!tabSelected)
            {
                return OptionsMenuTabKind.TabNotSelected;
            }

            if (!pageActive)
            {
                return OptionsMenuTabKind.PageNotShown;
            }

            if (!hasTarget)
            {
                return OptionsMenuTabKind.NoTarget;
            }

            return OptionsMenuTabKind.SelectTarget;
        }
    }
}

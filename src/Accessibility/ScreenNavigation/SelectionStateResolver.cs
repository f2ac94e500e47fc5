namespace Accessibility.ScreenNavigation
{
    using r = OptionsMenuTabKind;

    internal static class SelectionStateResolver
    {
        /// <summary>
        /// Flags are checked in argument order and the first false one decides the state; all true
        /// gives C.
        /// </summary>
        internal static r ResolveSelectionState(bool menuOpen, bool tabSelected, bool pageActive, bool hasTarget)
        {
            if (!menuOpen)
            {
                return r.A;
            }

            if (!tabSelected)
            {
                return r.a;
            }

            if (!pageActive)
            {
                return r.B;
            }

            if (!hasTarget)
            {
                return r.b;
            }

            return r.C;
        }
    }
}

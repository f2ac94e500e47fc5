/*
 * Maps four readiness flags to one OptionsMenuTabKind. The flags are checked in this order:
 * registration, tab selection, page shown, target; the first false one decides.
 */
using TMPro;
using UnityEngine;

namespace Accessibility.ScreenNavigation {
    internal static class GameplayFocusStateResolver {
        /// <summary>
        /// Example: (true, true, false, true) gives PageNotShown although a target exists.
        /// </summary>
        internal static OptionsMenuTabKind ResolveFocusState(bool menuRegistered, bool tabSelected, bool gameplayPageShown, bool hasTarget) {
            if (!menuRegistered) {
                return OptionsMenuTabKind.MenuNotRegistered;
            }

            if (!tabSelected) {
                return OptionsMenuTabKind.TabNotSelected;
            }

            if (!gameplayPageShown) {
                return OptionsMenuTabKind.PageNotShown;
            }

            if (!hasTarget) {
                return OptionsMenuTabKind.NoTarget;
            }

            return OptionsMenuTabKind.SelectTarget;
        }
    }
}

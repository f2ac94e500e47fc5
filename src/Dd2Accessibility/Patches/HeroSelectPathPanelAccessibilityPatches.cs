/*
 * Keeps focus correct around hero path selection. Choosing a path reapplies navigation, and
 * committing the actor's path reapplies navigation and moves focus. Toggling the path panel
 * reports the panel's open state both before and after the toggle, so the controller can tell
 * whether it opened or closed.
 */
using Assets.Code.Campaign;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class HeroSelectPathPanelAccessibilityPatches
    {
        [HarmonyPatch(
            typeof(HeroSelectBhv),
            nameof(HeroSelectBhv.SelectPath)
        )]
        internal static class HeroSelectPathSelectedPatch
        {
            private static void Postfix(HeroSelectBhv __instance)
            {
                global::Accessibility.HeroSelectFocusController.ApplyNavigation(__instance);
            }
        }

        [HarmonyPatch(
            typeof(HeroSelectBhv),
            nameof(HeroSelectBhv.SetSelectedActorPath)
        )]
        internal static class HeroSelectPathCommittedPatch
        {
            private static void Postfix(HeroSelectBhv __instance)
            {
                global::Accessibility.HeroSelectFocusController.ApplyNavigationAndFocus(__instance);
            }
        }

        [HarmonyPatch(
            typeof(HeroSelectBhv),
            "TogglePathSelectionPanel"
        )]
        internal static class HeroSelectPathPanelVisibilityPatch
        {
            /// <summary>
            /// Three underscores make Harmony inject the private m_pathPanelOpen field. The value
            /// read before the toggle is carried to the postfix in __state.
            /// </summary>
            private static void Prefix(bool ___m_pathPanelOpen, out bool __state)
            {
                __state = ___m_pathPanelOpen;
            }

            private static void Postfix(
                HeroSelectBhv __instance,
                bool ___m_pathPanelOpen,
                bool __state
            )
            {
                // The old and new states are passed in order. For example, false then true means
                // the panel has just opened.
                global::Accessibility.HeroSelectFocusController.HandleFocusChange(
                    __instance,
                    __state,
                    ___m_pathPanelOpen
                );
            }
        }
    }
}

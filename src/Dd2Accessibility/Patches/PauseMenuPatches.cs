/*
 * Hands the pause menu controller to PauseMenuAccessibilityHandler when it starts opening and when
 * it starts closing.
 */
using Assets.Code.UI.Controllers;
using Dd2Accessibility.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class PauseMenuPatches
    {
        [HarmonyPatch(typeof(PauseMenuUiControllerBhv), "OnScreenOpenStart")]
        internal static class PauseMenuUiControllerBhvOnScreenOpenStartPatch
        {
            private static void Postfix(PauseMenuUiControllerBhv __instance)
            {
                PauseMenuAccessibilityHandler.HandleScreenOpenStart(__instance);
            }
        }

        [HarmonyPatch(typeof(PauseMenuUiControllerBhv), "OnScreenCloseStart")]
        internal static class PauseMenuUiControllerBhvOnScreenCloseStartPatch
        {
            /// <summary>
            /// A prefix, so the handler sees the menu before the game's close-start logic runs.
            /// </summary>
            private static void Prefix(PauseMenuUiControllerBhv __instance)
            {
                PauseMenuAccessibilityHandler.HandleScreenCloseStart(__instance);
            }
        }
    }
}

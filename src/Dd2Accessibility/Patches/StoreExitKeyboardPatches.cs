/*
 * Registers the store screen with StoreInputHandler as it starts opening, and unregisters it as it
 * starts closing.
 */
using AccessibilityAnnouncements;
using Assets.Code.UI.Screens;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class StoreExitKeyboardPatches
    {
        [HarmonyPatch(typeof(StoreUiBhv), nameof(StoreUiBhv.OnScreenOpenStart))]
        internal static class StoreUiOnScreenOpenStartPatch
        {
            private static void Postfix(StoreUiBhv __instance)
            {
                StoreInputHandler.Register(__instance);
            }
        }

        [HarmonyPatch(typeof(StoreUiBhv), nameof(StoreUiBhv.OnScreenCloseStart))]
        internal static class StoreUiOnScreenCloseStartPatch
        {
            /// <summary>
            /// A prefix, so input handling is removed before the game's close logic runs.
            /// </summary>
            private static void Prefix(StoreUiBhv __instance)
            {
                StoreInputHandler.Unregister(__instance);
            }
        }
    }
}

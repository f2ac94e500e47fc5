/*
 * Announces the biome goal panel being toggled. The prefix stores whether the panel was active
 * before ToggleBiomeGoalPanel runs. Harmony passes that value to the postfix through __state, so
 * the announcer gets the old state after the toggle. For example, false means the panel was closed
 * before the call.
 */
using Assets.Code.Game;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DrivingBiomeGoalAccessibilityPatches
    {
        [HarmonyPatch(typeof(GameUIBhv), nameof(GameUIBhv.ToggleBiomeGoalPanel))]
        internal static class ToggleBiomeGoalPanelPatch
        {
            private static void Prefix(GameUIBhv __instance, out bool __state)
            {
                __state = __instance.IsBiomePanelActive;
            }

            private static void Postfix(GameUIBhv __instance, bool __state)
            {
                global::Accessibility.BiomePanelAnnouncer.OnBiomePanelToggled(__instance, __state);
            }
        }
    }
}

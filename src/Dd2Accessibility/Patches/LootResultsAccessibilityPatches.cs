/*
 * A single Harmony postfix asks LootScreenAnnouncer to announce the loot screen widget after its
 * OnScreenOpenCompleted runs; nothing is hooked on close.
 */
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches;

internal static class LootResultsAccessibilityPatches
{
    [HarmonyPatch(typeof(LootScreenWidgetBhv), "OnScreenOpenCompleted")]
    internal static class LootScreenWidgetOnScreenOpenCompletedPatch
    {
        private static void Postfix(LootScreenWidgetBhv __instance)
        {
            LootScreenAnnouncer.Announce(__instance);
        }
    }
}

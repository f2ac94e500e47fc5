/*
 * Hooks on the siege results widget have SiegeResultsSpeaker announce it after its
 * OnScreenOpenCompleted runs and forget it after its OnScreenCloseCompleted runs.
 */
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches;

internal static class KingdomSiegeResultsAccessibilityPatches
{
    [HarmonyPatch(typeof(SiegeResultsWidgetBhv), "OnScreenOpenCompleted")]
    internal static class SiegeResultsWidgetOnScreenOpenCompletedPatch
    {
        private static void Postfix(SiegeResultsWidgetBhv __instance)
        {
            SiegeResultsSpeaker.Announce(__instance);
        }
    }

    [HarmonyPatch(typeof(SiegeResultsWidgetBhv), "OnScreenCloseCompleted")]
    internal static class SiegeResultsWidgetOnScreenCloseCompletedPatch
    {
        private static void Postfix(SiegeResultsWidgetBhv __instance)
        {
            // Pairs with Announce above, keyed by the same widget instance.
            SiegeResultsSpeaker.ForgetWidget(__instance);
        }
    }
}

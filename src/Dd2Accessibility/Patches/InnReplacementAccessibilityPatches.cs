/*
 * Drives InnReplacementAnnouncer from the hero replacement screen. It announces the screen when
 * opening completes, cancels when closing starts, and begins a replacement just before a hero is
 * added to the party.
 */
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnReplacementAccessibilityPatches
    {
        [HarmonyPatch(typeof(InnReplacementScreenWidgetBhv), "OnScreenOpenCompleted")]
        internal static class InnReplacementScreenOnScreenOpenCompletedPatch
        {
            private static void Postfix(InnReplacementScreenWidgetBhv __instance)
            {
                InnReplacementAnnouncer.AnnounceReplacementScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(InnReplacementScreenWidgetBhv), "OnScreenCloseStart")]
        internal static class InnReplacementScreenOnScreenCloseStartPatch
        {
            private static void Postfix()
            {
                InnReplacementAnnouncer.CancelReplacement();
            }
        }

        [HarmonyPatch(typeof(InnReplacementActorBhv), "AddHeroToParty")]
        internal static class InnReplacementActorAddHeroToPartyPatch
        {
            /// <summary>
            /// A Prefix, so BeginReplacement runs before AddHeroToParty's own body.
            /// </summary>
            private static void Prefix(InnReplacementActorBhv __instance)
            {
                InnReplacementAnnouncer.BeginReplacement(__instance);
            }
        }
    }
}

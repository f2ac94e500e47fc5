/*
 * Announces the relationship matrix sub-screen when it is pushed, and speaks the selected actor
 * both on push and after a hero switch. Each call is tagged with the hook that made it.
 */
using AccessibilityAnnouncements;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class RelationshipMatrixAccessibilityPatches
    {
        [HarmonyPatch(typeof(SubScreenRelationshipMatrixBhv), nameof(SubScreenRelationshipMatrixBhv.OnScreenPushed))]
        internal static class RelationshipMatrixOnScreenPushedPatch
        {
            private static void Postfix(SubScreenRelationshipMatrixBhv __instance)
            {
                SubScreenElementAnnouncer.AnnounceSubScreenElement(__instance);
                // The literal names the hook that called, either screen-pushed or hero-switched,
                // and is passed to the speech call.
                RelationshipMatrixSpeech.SpeakActorSelection(__instance, "screen-pushed");
            }
        }

        [HarmonyPatch(typeof(SubScreenRelationshipMatrixBhv), nameof(SubScreenRelationshipMatrixBhv.SwitchToHero))]
        internal static class RelationshipMatrixSwitchToHeroPatch
        {
            private static void Postfix(SubScreenRelationshipMatrixBhv __instance)
            {
                RelationshipMatrixSpeech.SpeakActorSelection(__instance, "hero-switched");
            }
        }
    }
}

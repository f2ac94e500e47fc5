/*
 * Logs text snapshots of three screens that are not handled as standard pages, each under its own
 * tag. These are the hero story intro once its timeline completes, the kingdom presentation when
 * the kingdom map opens, and the kingdom results screen when RESULTS is entered. Each postfix
 * passes the screen's GameObject to ScreenTextSnapshot.LogHierarchy.
 */
using Assets.Code.Game;
using Assets.Code.Kingdom.Events;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.Kingdom.UI;
using Assets.Code.Story;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class NonStandardPageSnapshotPatches
    {
        [HarmonyPatch(typeof(HeroStoryIntroPresentationBhv), nameof(HeroStoryIntroPresentationBhv.OnTimelineComplete))]
        internal static class HeroStoryIntroTimelineCompletePatch
        {
            private static void Postfix(HeroStoryIntroPresentationBhv __instance)
            {
                // A null instance passes a null root instead of throwing on .gameObject.
                ScreenTextSnapshot.LogHierarchy(
                    "hero_story_intro_ready",
                    __instance == null ? null : __instance.gameObject);
            }
        }

        [HarmonyPatch(typeof(EventKingdomMapOpenChange), nameof(EventKingdomMapOpenChange.Trigger))]
        internal static class KingdomMapOpenChangePatch
        {
            private static void Postfix(
                bool isMapOpen,
                KingdomPresentationBhv kingdomPresentation)
            {
                // Trigger also reports the map closing; only openings that have a presentation to
                // read are logged.
                if (!isMapOpen || kingdomPresentation == null)
                {
                    return;
                }

                ScreenTextSnapshot.LogHierarchy(
                    "kingdom_presentation_open",
                    kingdomPresentation.gameObject);
            }
        }

        [HarmonyPatch(typeof(KingdomResultsScreenBhv), nameof(KingdomResultsScreenBhv.OnGameModeEnterStart))]
        internal static class KingdomResultsEnterPatch
        {
            private static void Postfix(KingdomResultsScreenBhv __instance, GameModeType enteringGameMode)
            {
                // Entering any other mode is ignored, so the snapshot is taken only for results.
                if (enteringGameMode != GameModeType.RESULTS)
                {
                    return;
                }

                ScreenTextSnapshot.LogHierarchy(
                    "kingdom_results_ready",
                    __instance == null ? null : __instance.gameObject);
            }
        }
    }
}

/*
 * Harmony hooks on the kingdom results screen report game mode entry and exit to
 * KingdomResultsAnnouncer. They also wrap the score presentation coroutine, so the results are
 * announced once that coroutine has run to its end.
 */
using System.Collections;
using Assets.Code.Game;
using Assets.Code.Kingdom.UI;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches;

[HarmonyPatch]
internal static class KingdomResultsAccessibilityPatches
{
    /// <summary>
    /// Re-yields each step of the native enumerator unchanged, then calls AnnounceResults. A null
    /// enumerator skips straight to the announcement, and a coroutine stopped before finishing
    /// never reaches it.
    /// </summary>
    private static IEnumerator WrapPlayScorePresentation(
        KingdomResultsScreenBhv screen,
        IEnumerator nativePresentation)
    {
        while (nativePresentation != null && nativePresentation.MoveNext())
        {
            yield return nativePresentation.Current;
        }

        KingdomResultsAnnouncer.AnnounceResults(screen);
    }

    [HarmonyPatch(typeof(KingdomResultsScreenBhv), "OnGameModeEnterStart")]
    private static class KingdomResultsEnterPatch
    {
        private static void Postfix(KingdomResultsScreenBhv __instance, GameModeType enteringGameMode)
        {
            KingdomResultsAnnouncer.OnGameModeChanged(__instance, enteringGameMode);
        }
    }

    [HarmonyPatch(typeof(KingdomResultsScreenBhv), nameof(KingdomResultsScreenBhv.PlayScorePresentation))]
    private static class KingdomResultsPlayScorePresentationPatch
    {
        private static void Postfix(KingdomResultsScreenBhv __instance, ref IEnumerator __result)
        {
            // Replacing __result makes the caller iterate the wrapper instead of the native
            // enumerator.
            __result = WrapPlayScorePresentation(__instance, __result);
        }
    }

    [HarmonyPatch(typeof(KingdomResultsScreenBhv), "OnGameModeExitComplete")]
    private static class KingdomResultsExitPatch
    {
        private static void Postfix(KingdomResultsScreenBhv __instance, GameModeType exitingGameMode)
        {
            KingdomResultsAnnouncer.OnResultsModeExited(__instance, exitingGameMode);
        }
    }
}

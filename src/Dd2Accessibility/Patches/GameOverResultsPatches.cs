/*
 * Reads the game over screen as it begins opening. Reads the results score only once the native
 * score coroutine has finished. The coroutine patch replaces the returned enumerator with a
 * wrapper that steps through the native one before speaking.
 */
using System.Collections;
using Assets.Code.UI.GUIText;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    [HarmonyPatch]
    internal static class GameOverResultsPatches
    {
        private static System.Collections.IEnumerator WrapPlayScoreCoroutine(
            Assets.Code.UI.Widgets.ResultsScoreUIWidgetBhv scoreWidget,
            System.Collections.IEnumerator nativeCoroutine
        )
        {
            // Each yielded value is passed through unchanged, so the caller waits as it would on
            // the native coroutine. A null coroutine skips straight to the reading.
            while (
                nativeCoroutine != null &&
                nativeCoroutine.MoveNext()
            )
            {
                yield return nativeCoroutine.Current;
            }

            // This is reached only if the wrapper is iterated to the end. A coroutine stopped
            // early never reads the score.
            global::Accessibility.GameOverSpeaker.ReadResultsScore(scoreWidget);
        }

        [HarmonyPatch(typeof(GameOverScreenWidgetBhv), nameof(GameOverScreenWidgetBhv.OnScreenOpenStart))]
        private static class GameOverScreenWidgetOnScreenOpenStartPatch
        {
            private static void Postfix(GameOverScreenWidgetBhv __instance)
            {
                global::Accessibility.GameOverSpeaker.ReadGameOverScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(ResultsScoreUIWidgetBhv), nameof(ResultsScoreUIWidgetBhv.PlayScoreCoroutine))]
        private static class ResultsScoreUIWidgetPlayScoreCoroutinePatch
        {
            private static void Postfix(
                ResultsScoreUIWidgetBhv __instance,
                ref System.Collections.IEnumerator __result
            )
            {
                // Iterator methods run lazily, so nothing in the wrapper executes here. The work
                // starts when the caller iterates the returned enumerator.
                __result = WrapPlayScoreCoroutine(__instance, __result);
            }
        }
    }
}

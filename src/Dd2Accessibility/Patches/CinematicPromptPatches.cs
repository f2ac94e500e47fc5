/*
 * Tells the cinematic prompt handler when a video is requested, when playback starts, and when the
 * skip prompt shows or hides.
 */
using Assets.Code.Game;
using Assets.Code.Video;
using Dd2Accessibility.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CinematicPromptPatches
    {
        /// <summary>
        /// The type list picks the Play overload with exactly these five parameters.
        /// </summary>
        [HarmonyPatch(
            typeof(VideoPlayerControllerBhv),
            "Play",
            new[]
            {
                typeof(string),
                typeof(System.Action),
                typeof(bool),
                typeof(CinematicGameModeChangeType),
                typeof(GameModeType)
            })]
        internal static class VideoPlayerPlayPatch
        {
            private static void Postfix(bool __result, bool isSkippable)
            {
                // Only a Play call that returned true and was skippable counts. For example,
                // isSkippable true with __result false passes false.
                CinematicPromptAccessibilityHandler.HandleCinematicPlayRequested(__result && isSkippable);
            }
        }

        [HarmonyPatch(typeof(VideoPlayerControllerBhv), "OnPlayCinematic")]
        internal static class VideoPlayerOnPlayCinematicPatch
        {
            private static void Postfix()
            {
                CinematicPromptAccessibilityHandler.HandleCinematicPlaybackStarted();
            }
        }

        [HarmonyPatch(typeof(MovieScreenBhv), "SetSkipDialogVisible")]
        internal static class MovieScreenSetSkipDialogVisiblePatch
        {
            private static void Postfix(bool isVisible)
            {
                // isVisible is passed on unchanged, for both showing and hiding the prompt.
                CinematicPromptAccessibilityHandler.HandleSkipPromptVisibilityChanged(isVisible);
            }
        }
    }
}

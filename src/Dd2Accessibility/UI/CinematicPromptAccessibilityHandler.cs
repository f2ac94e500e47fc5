using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Tells the player that a cinematic can be skipped when it starts, and speaks the skip prompt
    /// each time it appears. A cinematic that cannot be skipped stays silent.
    /// </summary>
    public static class CinematicPromptAccessibilityHandler
    {
        private static bool cinematicSkippable;
        private static bool skipPromptVisible;

        /// <summary>
        /// The request may come before the video begins, so it is only remembered here.
        /// </summary>
        public static void HandleCinematicPlayRequested(bool skippable)
        {
            cinematicSkippable = skippable;
            skipPromptVisible = false;
            ModLog.LogNotice("Cinematic play requested, skippable=" + skippable);
        }

        public static void HandleCinematicPlaybackStarted()
        {
            if (cinematicSkippable)
            {
                ScreenReaderService.Say(Loc.Get("cinematic.skippable"));
            }
        }

        /// <summary>
        /// Only the change from hidden to shown is spoken, through the button-prompt reader, so a
        /// repeated show is not read twice.
        /// </summary>
        public static void HandleSkipPromptVisibilityChanged(bool isVisible)
        {
            if (isVisible && !skipPromptVisible)
            {
                PromptAccessibilityHandler.HandleReadablePrompt(Loc.Get("cinematic.skip_prompt"), null);
            }

            skipPromptVisible = isVisible;
        }
    }
}

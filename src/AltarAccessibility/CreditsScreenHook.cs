/*
 * Speaks the credits aloud when a screen holding a credits widget opens. It collects the text of
 * every TMP_Text under the widget, including inactive ones, and builds a line navigator from them.
 * It splits the navigator's lines into chunks of at most MaxChunkCharacters and passes each chunk
 * to the screen reader in order. The screen's instance ID is kept so that only closing that same
 * screen clears the stored navigator.
 */
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using Diagnostics;
using TMPro;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Reads the credits screen aloud in chunks when it opens and forgets it when it closes.
    /// </summary>
    internal static class CreditsScreenHook
    {
        /// <summary>
        /// Upper length of each spoken chunk; a single line longer than this is cut into pieces of
        /// exactly this length.
        /// </summary>
        private const int MaxChunkCharacters = 1000;

        private static CreditsLineNavigator navigator;
        /// <summary>
        /// Zero after a matching close, so a later close of any other screen falls through the
        /// check in OnScreenClosed.
        /// </summary>
        private static int screenInstanceId;

        public static void OnScreenOpened(UiScreenBhv screen)
        {
            CreditsScreenWidgetBhv widget = FindCreditsWidget(screen);
            // Screens without a credits widget leave any earlier navigator and ID untouched.
            if (widget == null)
                return;

            screenInstanceId = screen.GetInstanceID();
            navigator = CreditsLineNavigator.FromTexts(ReadTexts(widget));
            ModLog.LogNotice(string.Format(LocKeys.CreditsLinesAnnounced, navigator.Count));

            string[] chunks = CreditsLineSpeech.BuildChunks(navigator.Lines, MaxChunkCharacters);
            ModLog.LogNotice(string.Format(LocKeys.CreditsChunkAnnounced, chunks.Length, MaxChunkCharacters));

            for (int i = 0; i < chunks.Length; i++)
                ScreenReaderService.Say(chunks[i]);
        }

        public static void OnScreenClosed(UiScreenBhv screen)
        {
            if (screen == null || screen.GetInstanceID() != screenInstanceId)
                return;

            ModLog.LogNotice(LocKeys.CreditsEnded);
            navigator = null;
            screenInstanceId = 0;
        }

        private static CreditsScreenWidgetBhv FindCreditsWidget(UiScreenBhv screen)
        {
            if (screen == null)
                return null;

            // Passing true also searches inactive children, so a hidden widget is still found.
            return screen.GetComponentInChildren<CreditsScreenWidgetBhv>(true);
        }

        private static string[] ReadTexts(CreditsScreenWidgetBhv widget)
        {
            TMP_Text[] texts = widget.GetComponentsInChildren<TMP_Text>(true);
            string[] result = new string[texts.Length];
            for (int i = 0; i < texts.Length; i++)
                result[i] = texts[i] == null ? string.Empty : texts[i].text;

            return result;
        }
    }
}

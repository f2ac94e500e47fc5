/*
 * Handles subtitles being shown or hidden. Hiding clears IsSubtitleActive and resets the shared
 * SubtitleSpeechDecision. Showing reads the subtitle text from the data context and speaks it when
 * that decision allows, setting IsSubtitleActive only in that case. A declined subtitle leaves the
 * flag as it was. Every path passes the state on to DoomResetScreenReader.
 */
using Accessibility;
using App.Text;
using Assets.Code.Data;
using Diagnostics;
using UnityEngine;
using Dd2Accessibility.Services;

namespace Dd2Accessibility.UI
{
    public static class SubtitleAccessibilityHandler
    {
        public static bool IsSubtitleActive { get; private set; }

        private static readonly SubtitleSpeechDecision Speech = new SubtitleSpeechDecision();

        public static void HandleSubtitleDisplay(
            bool isBecomingActive, string locKey, DataContextBhv dataContextBhv)
        {
            if (!isBecomingActive)
            {
                IsSubtitleActive = false;
                Speech.Reset();
                ModLog.LogNotice(StringTable.ajE() + locKey);
                DoomResetScreenReader.HandleSubtitleState(isBecomingActive, locKey);
                return;
            }

            if (dataContextBhv == null)
            {
                ModLog.LogWarning2(StringTable.aje() + locKey);
            }

            // A missing data context still continues with empty text, leaving the choice to
            // SubtitleSpeechDecision.
            string subtitleText = dataContextBhv == null
                ? string.Empty
                : dataContextBhv.GetStringValue(StringTable.ajF());
            string speechText;
            if (Speech.ShouldSpeak(subtitleText, out speechText))
            {
                IsSubtitleActive = true;
                ModLog.LogNotice(StringTable.ajf() + locKey + StringTable.tv() + speechText);
                ScreenReaderService.Say(speechText);
                DoomResetScreenReader.HandleSubtitleState(isBecomingActive, locKey);
            }
            else
            {
                ModLog.LogNotice(string.Format(StringTable.ajG(), locKey, isBecomingActive));
                DoomResetScreenReader.HandleSubtitleState(isBecomingActive, locKey);
            }
        }
    }
}

/*
 * Speaks a bark as an actor label followed by its text, but only in combat or driving mode and
 * only when no earlier announcer has claimed it. Each missing piece stops the announcement: the
 * data context, the context's string value, the sanitized text, or the actor label. In each such
 * case it logs a warning that names the reason and speaks a generic fallback message instead.
 */
using App.Text;
using Assets.Code.Bark;
using Assets.Code.Game;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using AltarAccessibility;
using Diagnostics;
using UnityEngine;

namespace Accessibility.ScreenNavigation
{
    internal static class BarkTextAnnouncer
    {
        public static void AnnounceBarkText(BarkInstanceBhv bark, uint actorGuid, Assets.Code.Source.SourceType sourceType, string sourceId, string barkText, bool alreadyAnnounced)
        {
            GameModeType currentMode = GameModeMgr.CurrentMode;
            // Outside these two modes it returns without a skip report or any speech.
            if (currentMode != GameModeType.COMBAT && currentMode != GameModeType.DRIVING)
            {
                return;
            }

            if (alreadyAnnounced)
            {
                return;
            }

            if (bark == null || bark.DataContext == null)
            {
                ReportSkipped(actorGuid, currentMode, sourceType, sourceId, StringTable.acE());
                return;
            }

            // This value only decides whether to go on and appears in the log line; the spoken
            // text comes from barkText.
            string stringValue = bark.DataContext.GetStringValue(StringTable.JI());
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                ReportSkipped(actorGuid, currentMode, sourceType, sourceId, StringTable.ace());
                return;
            }

            string text = TextSanitizer.ForLog(barkText);
            if (string.IsNullOrWhiteSpace(text))
            {
                ReportSkipped(actorGuid, currentMode, sourceType, sourceId, StringTable.acF());
                return;
            }

            string saoLabel = ActorNameFormatter.GetActorDescriptionById(actorGuid, StringTable.acf());
            if (string.IsNullOrWhiteSpace(saoLabel))
            {
                ReportSkipped(actorGuid, currentMode, sourceType, sourceId, StringTable.acG());
                return;
            }

            // The localized template receives the actor label first and the sanitized text second.
            string format = Loc.Get(StringTable.acg(), saoLabel, text);
            ModLog.LogNotice(string.Format(StringTable.acH(), currentMode, actorGuid) + StringTable.Ic() + OrFallback(sourceType?.GetName()) + StringTable.hZ() + OrFallback(sourceId) + StringTable.ach() + OrFallback(stringValue) + StringTable.CachedText251() + TextSanitizer.ForLog(format) + StringTable.CachedText252());
            ScreenReaderService.Say(format);
        }

        private static void ReportSkipped(uint actorGuid, GameModeType mode, Assets.Code.Source.SourceType sourceType, string sourceId, string reason)
        {
            ModLog.LogWarning2(string.Format(StringTable.acI(), reason, mode, actorGuid) + StringTable.Ic() + OrFallback(sourceType?.GetName()) + StringTable.hZ() + OrFallback(sourceId));
            ScreenReaderService.Say(Loc.Get(StringTable.aci()));
        }

        /// <summary>
        /// Sanitizes the value and returns a fixed placeholder when the result is null, empty or
        /// whitespace, so no log field is left blank.
        /// </summary>
        private static string OrFallback(string value)
        {
            string text = TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            return StringTable.Im();
        }
    }
}

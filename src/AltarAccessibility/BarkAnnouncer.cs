/*
 * Turns in-game barks and torch value changes into screen reader speech during an expedition in
 * combat mode. AnnounceBark checks that a bark belongs to an expedition, builds a speaker-and-text
 * line and speaks it. AnnounceTorchChange speaks rounded torch gains or losses. Suppress and
 * Resume share a nesting counter, and torch changes are spoken only while that counter is above
 * zero, so each Suppress should be paired with one Resume.
 */
using Assets.Code.Bark;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using System;

namespace AltarAccessibility
{
    internal static class BarkAnnouncer
    {
        private const string ExpeditionTypeKey = "ExpeditionType";
        private const string ExpeditionTypePrefix = "Expedition";

        /// <summary>
        /// Nesting depth of open Suppress scopes; Resume never lets it drop below zero.
        /// </summary>
        private static int _depth;

        public static void Suppress()
        {
            _depth++;
            ModLog.LogNotice(string.Format(Loc.Log.DIALOGUE_SCOPE_STARTED, _depth));
        }

        public static void Resume()
        {
            // An unmatched Resume resets the counter to zero and logs a warning instead of going
            // negative.
            if (_depth <= 0)
            {
                _depth = 0;
                ModLog.LogWarning2(Loc.Log.DIALOGUE_SCOPE_END_IGNORED);
                return;
            }

            _depth--;
            ModLog.LogNotice(string.Format(Loc.Log.DIALOGUE_SCOPE_ENDED, _depth));
        }

        /// <summary>
        /// Returns false when the bark does not belong on this path, so the caller can handle it.
        /// Once the bark is known to be an expedition bark, it returns true even if no usable line
        /// could be built; in that case the generic unresolved message is spoken.
        /// </summary>
        public static bool AnnounceBark(BarkInstanceBhv instance, uint id, SourceType sourceType, string text)
        {
            if (sourceType != SourceType.BARK || !IsExpeditionActive())
            {
                return false;
            }

            if (instance == null || instance.DataContext == null)
            {
                return false;
            }

            var expeditionType = instance.DataContext.GetStringValue(ExpeditionTypeKey);
            if (string.IsNullOrWhiteSpace(expeditionType))
            {
                return false;
            }

            // Ordinal, case-sensitive prefix test: the stored expedition type must begin with
            // exactly the ExpeditionTypePrefix text.
            if (!expeditionType.StartsWith(ExpeditionTypePrefix, StringComparison.Ordinal))
            {
                return false;
            }

            var sanitized = TextSanitizer.ForLog(text);
            var speaker = ActorNameFormatter.GetActorNameById(id, Loc.Keys.DIALOGUE_SOURCE_EXPEDITION);
            if (string.IsNullOrWhiteSpace(speaker) || string.IsNullOrWhiteSpace(sanitized))
            {
                Fail(string.Format(Loc.Log.DIALOGUE_BARK_SANITIZE_FAILED, id, expeditionType));
                return true;
            }

            var line = Loc.Get(Loc.Keys.DIALOGUE_LINE, speaker, sanitized);
            ModLog.LogNotice(string.Format(Loc.Log.DIALOGUE_BARK, id, TextSanitizer.ForLog(line)));
            ScreenReaderService.Say(line);
            return true;
        }

        public static void AnnounceTorchChange(RunValueType type, float loggedValue, float newValue, bool combatAware)
        {
            // Skipped when no Suppress scope is open, when the caller marks the change as
            // combat-aware, for any run value other than torch, or outside an active expedition.
            if (_depth <= 0 || combatAware || type != RunValueType.TORCH || !IsExpeditionActive())
            {
                return;
            }

            var loggedInt = MathUtils.RoundToInt(loggedValue);
            var newInt = MathUtils.RoundToInt(newValue);
            // Changes that round to the same integer are not spoken. For example, 80 to 75 gives
            // amount 5 and picks the lost template with 5 and 75.
            if (loggedInt == newInt)
            {
                return;
            }

            var amount = Math.Abs(newInt - loggedInt);
            var line = Loc.Get(
                newInt < loggedInt ? Loc.Keys.DIALOGUE_TORCH_LOST : Loc.Keys.DIALOGUE_TORCH_GAINED,
                amount,
                newInt);

            ModLog.LogNotice(string.Format(Loc.Log.DIALOGUE_TORCH, loggedInt, newInt, TextSanitizer.ForLog(line)));
            ScreenReaderService.Say(line);
        }

        private static bool IsExpeditionActive()
        {
            // All four conditions must hold; HasInstance is checked before Instance is read.
            return GameModeMgr.CurrentMode == GameModeType.COMBAT &&
                   Singleton<GameTypeMgr>.HasInstance() &&
                   Singleton<GameTypeMgr>.Instance.IsGameTypeStarted &&
                   Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.EXPEDITION;
        }

        private static void Fail(string context)
        {
            ModLog.LogWarning2(Loc.Log.DIALOGUE_UNRESOLVED + context);
            ScreenReaderService.Say(Loc.Get(Loc.Keys.DIALOGUE_UNRESOLVED));
        }
    }
}

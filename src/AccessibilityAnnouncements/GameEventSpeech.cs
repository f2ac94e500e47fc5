/*
 * Turns two kinds of game events into screen reader speech during an expedition run: driving barks
 * tied to a known route, and changes to the stage coach's armor and wheels values. Each entry
 * point first checks game mode, game type and the relevant singletons, then builds a localized
 * message, logs it and hands it to ScreenReaderService. When an event qualifies but the data
 * needed to describe it is missing, ReportUnavailable logs a warning and speaks a localized
 * fallback rather than staying silent.
 */
using System;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Bark;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map.Generation.Route;
using Assets.Code.UI.Widgets;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using UnityEngine;

namespace AccessibilityAnnouncements
{
    internal static class GameEventSpeech
    {
        /// <summary>
        /// Returns false when the bark is outside this method's scope (not a driving source, not in
        /// driving mode, no expedition, blank route guid, or a guid the route library does not
        /// hold); returns true once it has either spoken the bark or reported it unavailable.
        /// </summary>
        public static bool AnnounceBark(BarkInstanceBhv barkInstance, uint source, SourceType sourceType, string routeGuid, string text)
        {
            if (sourceType != SourceType.DRIVING || GameModeMgr.CurrentMode != GameModeType.DRIVING || !IsExpeditionRunning() || string.IsNullOrWhiteSpace(routeGuid))
            {
                return false;
            }

            // A missing route library counts as handled with a fallback, while a guid absent from
            // an existing library counts as out of scope.
            if (!SingletonMonoBehaviour<Library<string, RouteDefinition>>.HasInstance(false))
            {
                ReportUnavailable(StringTable.Text3412(), StringTable.Text3413());
                return true;
            }

            if (SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(routeGuid) == null)
            {
                return false;
            }

            if (barkInstance == null || barkInstance.DataContext == null)
            {
                ReportUnavailable(StringTable.Text3414(), StringTable.Text3413());
                return true;
            }

            // This context value is used only in the warning message below.
            var barkText = barkInstance.DataContext.GetStringValue(StringTable.Text952());
            var cleanText = TextSanitizer.ForLog(text);
            var sourceName = ReadSourceName(source);

            // Speech needs both a speaker name and non-blank text; if either is missing the
            // fallback is spoken instead.
            if (string.IsNullOrWhiteSpace(sourceName) || string.IsNullOrWhiteSpace(cleanText))
            {
                ReportUnavailable(string.Format(StringTable.Text3415(), source, routeGuid, barkText), StringTable.Text3413());
                return true;
            }

            var message = Loc.Get(StringTable.Text3416(), sourceName, cleanText);
            global::Diagnostics.ModLog.LogNotice(string.Format(StringTable.Text3417(), source, routeGuid, TextSanitizer.ForLog(message)));
            ScreenReaderService.Say(message);

            return true;
        }

        public static void AnnounceStageCoachValue(RunValueType valueType, float previousValue, float currentValue, bool ignoreUpdateAnimation)
        {
            // Animation-suppressed updates are skipped, as is any change while the stage coach UI
            // is hidden.
            if (ignoreUpdateAnimation || valueType == null || !IsExpeditionRunning() || !IsStageCoachUiVisible())
            {
                return;
            }

            var isArmor = valueType == RunValueType.STAGE_COACH_ARMOR;
            var isHealth = valueType == RunValueType.STAGE_COACH_WHEELS;

            if (!isArmor && !isHealth)
            {
                return;
            }

            // Values are rounded before comparing, so a change that rounds to the same integer is
            // not spoken.
            var previous = MathUtils.RoundToInt(previousValue);
            var current = MathUtils.RoundToInt(currentValue);

            if (previous == current)
            {
                return;
            }

            var max = ReadMaxValue(isArmor);

            // A non-positive max, including the 0 that ReadMaxValue returns without a run data
            // manager, is reported unavailable instead of spoken.
            if (max <= 0)
            {
                ReportUnavailable(string.Format(StringTable.Text3418(), valueType.GetName(), previous, current), StringTable.Text3419());
                return;
            }

            var partName = Loc.Get(isArmor ? StringTable.Text3421() : StringTable.Text3420());
            // Three messages are possible: a drop to zero (wheels 12 to 0 gives delta 12 plus
            // max), a drop (armor 10 to 7 gives delta 3, current 7 plus max), or otherwise a rise,
            // since equal values already returned.
            var delta = Math.Abs(current - previous);
            string message;

            if (current < previous && current == 0)
            {
                message = Loc.Get(StringTable.Text3422(), partName, delta, max);
            }
            else if (current < previous)
            {
                message = Loc.Get(StringTable.Text3423(), partName, delta, current, max);
            }
            else
            {
                message = Loc.Get(StringTable.Text3424(), partName, delta, current, max);
            }

            global::Diagnostics.ModLog.LogNotice(string.Format(StringTable.Text3425(), valueType.GetName(), previous, current, max, TextSanitizer.ForLog(message)));
            ScreenReaderService.Say(message);
        }

        private static bool IsExpeditionRunning()
        {
            return Singleton<GameTypeMgr>.HasInstance() && Singleton<GameTypeMgr>.Instance.IsGameTypeStarted && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.EXPEDITION;
        }

        /// <summary>
        /// In driving mode the driving UI must be active; in the inn the stage coach sheet must be
        /// open; any other mode counts as hidden.
        /// </summary>
        private static bool IsStageCoachUiVisible()
        {
            if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                return SingletonMonoBehaviour<GameUIBhv>.HasInstance(false) && SingletonMonoBehaviour<GameUIBhv>.Instance.IsDrivingUIActive;
            }

            return GameModeMgr.CurrentMode == GameModeType.INN
                && SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
                && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachSheetActive;
        }

        private static int ReadMaxValue(bool armor)
        {
            if (!Singleton<GameTypeMgr>.HasInstance() || Singleton<GameTypeMgr>.Instance.RunDataManager == null)
            {
                return 0;
            }

            var statType = armor ? RunStatType.STAGE_COACH_ARMOR_MAX_VALUE : RunStatType.STAGE_COACH_WHEELS_MAX_VALUE;
            var value = Singleton<GameTypeMgr>.Instance.RunDataManager.GetStatValue(statType, null);

            return MathUtils.RoundToInt(value);
        }

        /// <summary>
        /// Prefers the actor's name and falls back to its class name; returns empty when the actor
        /// library or the actor is absent.
        /// </summary>
        private static string ReadSourceName(uint source)
        {
            if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                return string.Empty;
            }

            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(source);

            if (actor == null)
            {
                return string.Empty;
            }

            var actorName = TextSanitizer.ForLog(actor.ActorName);

            if (!string.IsNullOrWhiteSpace(actorName))
            {
                return actorName;
            }

            return TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
        }

        /// <summary>
        /// The message reaches only the log; what is spoken is the localized unavailableText key.
        /// </summary>
        private static void ReportUnavailable(string message, string unavailableText)
        {
            global::Diagnostics.ModLog.LogWarning2(StringTable.Text3426() + message);
            ScreenReaderService.Say(Loc.Get(unavailableText));
        }
    }
}

/*
 * Turns combat events from the game's event manager into short spoken announcements, and answers
 * an on-demand request for the next actor in the turn order. Subscribe registers eight handlers
 * once and Unsubscribe removes them; the subscribed flag also gates AnnounceNextActor. Each
 * handler builds a dedupe key from an event-specific prefix plus the event's ids, and a localized
 * message, then passes both to AnnounceOnce. AnnounceOnce speaks only when the key differs from
 * the last spoken key. Battle begin and battle result clear that key so each battle starts fresh.
 */
using System;
using App.Text;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Skill;
using Assets.Code.UI;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;

namespace AltarAccessibility
{
    internal static class BattleEventAnnouncer
    {
        /// <summary>
        /// Prevents double registration; Subscribe and Unsubscribe do nothing when the flag already
        /// has the value they would set.
        /// </summary>
        private static bool isSubscribed;
        /// <summary>
        /// Only the immediately preceding key is remembered, so an event can be spoken again once
        /// any other announcement has come in between.
        /// </summary>
        private static string lastAnnouncementKey;

        public static void Subscribe()
        {
            if (isSubscribed)
            {
                return;
            }

            // Each delegate is created on first use and cached, so Subscribe and Unsubscribe hand
            // the very same instance to the event manager.
            EventManager.AddListener(ListenerCache.BattleBeginListener ?? (ListenerCache.BattleBeginListener = OnBattleBegin), false, 0);
            EventManager.AddListener(ListenerCache.BattleStartRoundListener ?? (ListenerCache.BattleStartRoundListener = OnBattleStartRound), false, 0);
            EventManager.AddListener(ListenerCache.BattleStateChangedListener ?? (ListenerCache.BattleStateChangedListener = OnBattleStateChanged), false, 0);
            EventManager.AddListener(ListenerCache.CombatInputStateChangedListener ?? (ListenerCache.CombatInputStateChangedListener = OnCombatInputStateChanged), false, 0);
            EventManager.AddListener(ListenerCache.SkillSelectionChangedListener ?? (ListenerCache.SkillSelectionChangedListener = OnSkillSelectionChanged), false, 0);
            EventManager.AddListener(ListenerCache.SkillTargetSelectedListener ?? (ListenerCache.SkillTargetSelectedListener = OnSkillTargetSelected), false, 0);
            EventManager.AddListener(ListenerCache.BattlePassListener ?? (ListenerCache.BattlePassListener = OnBattlePass), false, 0);
            EventManager.AddListener(ListenerCache.BattleResultListener ?? (ListenerCache.BattleResultListener = OnBattleResult), false, 0);
            isSubscribed = true;
            ModLog.LogNotice(StringTable.Text651());
        }

        public static void Unsubscribe()
        {
            if (!isSubscribed)
            {
                return;
            }

            EventManager.RemoveListener(ListenerCache.BattleBeginListener ?? (ListenerCache.BattleBeginListener = OnBattleBegin));
            EventManager.RemoveListener(ListenerCache.BattleStartRoundListener ?? (ListenerCache.BattleStartRoundListener = OnBattleStartRound));
            EventManager.RemoveListener(ListenerCache.BattleStateChangedListener ?? (ListenerCache.BattleStateChangedListener = OnBattleStateChanged));
            EventManager.RemoveListener(ListenerCache.CombatInputStateChangedListener ?? (ListenerCache.CombatInputStateChangedListener = OnCombatInputStateChanged));
            EventManager.RemoveListener(ListenerCache.SkillSelectionChangedListener ?? (ListenerCache.SkillSelectionChangedListener = OnSkillSelectionChanged));
            EventManager.RemoveListener(ListenerCache.SkillTargetSelectedListener ?? (ListenerCache.SkillTargetSelectedListener = OnSkillTargetSelected));
            EventManager.RemoveListener(ListenerCache.BattlePassListener ?? (ListenerCache.BattlePassListener = OnBattlePass));
            EventManager.RemoveListener(ListenerCache.BattleResultListener ?? (ListenerCache.BattleResultListener = OnBattleResult));
            // Clearing the key means the first announcement after resubscribing is never
            // suppressed as a repeat.
            lastAnnouncementKey = null;
            isSubscribed = false;
            ModLog.LogNotice(StringTable.Text652());
        }

        public static bool AnnounceNextActor()
        {
            if (!isSubscribed || !CombatModeGuard.IsCombatModeActive())
            {
                return false;
            }

            // Index 1 of the remaining turn order is taken as the next actor. Fewer than two
            // entries therefore means a localized notice is spoken instead, and the call still
            // counts as handled.
            var turnOrder = QueryTurnOrder.Trigger(true).m_RemainingTurnOrder;
            if (turnOrder.Count < 2)
            {
                ModLog.LogLabeled(StringTable.Text653(), StringTable.Text654());
                ScreenReaderService.Say(Loc.Get(StringTable.Text655()));
                return true;
            }

            var nextActorGuid = turnOrder[1];
            // This path bypasses AnnounceOnce, so asking twice speaks twice.
            var actorName = SpeechFormatter.FormatLabel(ActorNameFormatter.GetActorNameById(nextActorGuid, StringTable.Text656()));
            ModLog.LogLabeled(StringTable.Text653(), string.Format(StringTable.Text657(), nextActorGuid, actorName));
            ScreenReaderService.Say(actorName);
            return true;
        }

        private static void OnBattleBegin(EventBattleBegin battleBegin)
        {
            if (battleBegin == null)
            {
                ModLog.LogWarning2(StringTable.Text658());
                return;
            }

            // Reset before announcing, so a key left from a previous battle cannot suppress the
            // new battle's opening.
            ResetLastAnnouncement();
            AnnounceOnce(StringTable.Text659() + battleBegin.m_battleIndex, Loc.Get(StringTable.Text660()));
        }

        private static void OnBattleStartRound(EventBattleStartRound startRound)
        {
            if (startRound == null)
            {
                ModLog.LogWarning2(StringTable.Text661());
                return;
            }

            // Keyed by round number, so a repeated event for round 3 is dropped while round 4 is
            // spoken.
            AnnounceOnce(StringTable.Text662() + startRound.m_Round, Loc.Get(StringTable.Text663(), startRound.m_Round));
        }

        private static void OnBattleStateChanged(EventBattleStateChanged stateChanged)
        {
            if (stateChanged == null)
            {
                ModLog.LogWarning2(StringTable.Text664());
                return;
            }

            // Only entering turn selection is announced, naming the current actor; keying by actor
            // guid stops the same actor being announced twice in a row.
            if (stateChanged.m_ToBattleState != BattleState.IN_TURN_SELECT)
            {
                return;
            }

            var message = SpeechFormatter.FormatValue(GetActorName(stateChanged.m_CurrentActorActorGuid, StringTable.Text665()));
            AnnounceOnce(StringTable.Text666() + stateChanged.m_CurrentActorActorGuid, message);
        }

        private static void OnCombatInputStateChanged(EventCombatInputStateChanged inputStateChanged)
        {
            if (inputStateChanged == null)
            {
                ModLog.LogWarning2(StringTable.Text667());
                return;
            }

            // Only the academic and command input states are spoken. Their keys are fixed, so
            // switching back and forth speaks each change, while a repeat of the same state is
            // dropped.
            if (inputStateChanged.InputState == SkillSelectionBhv.InputState.ACADEMIC)
            {
                AnnounceOnce(StringTable.Text668(), Loc.Get(StringTable.Text669()));
                return;
            }

            if (inputStateChanged.InputState == SkillSelectionBhv.InputState.COMMAND)
            {
                AnnounceOnce(StringTable.Text670(), Loc.Get(StringTable.Text671()));
            }
        }

        private static void OnSkillSelectionChanged(EventSkillSelectionChanged selectionChanged)
        {
            if (selectionChanged == null)
            {
                ModLog.LogWarning2(StringTable.Text672());
                return;
            }

            if (!selectionChanged.m_IsSelected)
            {
                return;
            }

            // Selections not made by the user are spoken as actor and skill together, while user
            // selections speak only the skill name. The two forms use different key prefixes, so
            // one never suppresses the other for the same actor and skill.
            if (!selectionChanged.m_IsUserInput)
            {
                var actorName = GetActorName(selectionChanged.m_ActorGuid, StringTable.Text673());
                var skillName = GetSkillName(selectionChanged.m_SkillId, StringTable.Text674());
                var selectedMessage = SpeechFormatter.FormatPair(actorName, skillName);
                AnnounceOnce(StringTable.Text675() + selectionChanged.m_ActorGuid + StringTable.Text676() + selectionChanged.m_SkillId, selectedMessage);
                return;
            }

            var focusMessage = SpeechFormatter.FormatCaption(GetSkillName(selectionChanged.m_SkillId, StringTable.Text677()));
            AnnounceOnce(StringTable.Text678() + selectionChanged.m_ActorGuid + StringTable.Text676() + selectionChanged.m_SkillId, focusMessage);
        }

        private static void OnSkillTargetSelected(EventSkillTargetSelected targetSelected)
        {
            if (targetSelected == null)
            {
                ModLog.LogWarning2(StringTable.Text679());
                return;
            }

            var actorName = GetActorName(targetSelected.m_ActorGuid, StringTable.Text680());
            var targetName = GetActorName(targetSelected.TargetGuid, StringTable.Text681());
            var skillName = GetSkillName(targetSelected.SkillId, StringTable.Text682());
            var message = SpeechFormatter.FormatTriple(actorName, targetName, skillName);
            // The key joins actor, target and skill ids, so retargeting the same skill onto a
            // different actor is spoken again.
            AnnounceOnce(StringTable.Text683() + targetSelected.m_ActorGuid + StringTable.Text676() + targetSelected.TargetGuid + StringTable.Text676() + targetSelected.SkillId, message);
        }

        private static void OnBattlePass(EventBattlePass battlePass)
        {
            if (battlePass == null)
            {
                ModLog.LogWarning2(StringTable.Text684());
                return;
            }

            var message = SpeechFormatter.FormatSanitized(GetActorName(battlePass.m_ActorGuid, StringTable.Text685()));
            AnnounceOnce(StringTable.Text686() + battlePass.m_ActorGuid, message);
        }

        private static void OnBattleResult(EventBattleResult battleResult)
        {
            // The reset comes before the null checks, so even a result event without data clears
            // the last key.
            ResetLastAnnouncement();
            if (battleResult == null)
            {
                ModLog.LogWarning2(StringTable.Text687());
                return;
            }

            if (battleResult.m_BattleResult == null)
            {
                ModLog.LogWarning2(StringTable.Text688());
                return;
            }

            // Only a completed battle sequence is announced; intermediate results are logged and
            // stay silent.
            if (!battleResult.m_BattleResult.IsBattleSequenceComplete)
            {
                ModLog.LogNotice(StringTable.Text689());
                return;
            }

            AnnounceOnce(StringTable.Text690(), Loc.Get(StringTable.Text691()));
        }

        /// <summary>
        /// ActorNameFormatter logs and returns empty when the id cannot be resolved.
        /// </summary>
        private static string GetActorName(uint actorGuid, string context)
        {
            return ActorNameFormatter.GetActorNameById(actorGuid, context);
        }

        /// <summary>
        /// A blank skill id returns empty without a lookup. A blank looked-up name is logged but
        /// still returned, leaving the speech formatter to combine it.
        /// </summary>
        private static string GetSkillName(string skillId, string context)
        {
            if (string.IsNullOrWhiteSpace(skillId))
            {
                ModLog.LogWarning2(StringTable.Text692() + context);
                return string.Empty;
            }

            var skillName = SkillDescription.GetNameText(skillId);
            if (string.IsNullOrWhiteSpace(skillName))
            {
                ModLog.LogWarning2(StringTable.Text693() + context + StringTable.Text694() + skillId);
            }

            return skillName;
        }

        /// <summary>
        /// A blank message is skipped without touching the last key, so it neither speaks nor
        /// affects dedupe. Otherwise the key is stored before speaking and compared ordinally with
        /// the previous one.
        /// </summary>
        private static void AnnounceOnce(string key, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            if (lastAnnouncementKey == key)
            {
                ModLog.LogNotice(StringTable.Text695() + key);
                return;
            }

            lastAnnouncementKey = key;
            ModLog.LogNotice(StringTable.Text696() + key + StringTable.CachedText251() + message + StringTable.CachedText252());
            ScreenReaderService.Say(message);
        }

        private static void ResetLastAnnouncement()
        {
            lastAnnouncementKey = null;
        }

        /// <summary>
        /// Holds the handler delegates for the rest of the process; whichever of Subscribe or
        /// Unsubscribe runs first fills each field.
        /// </summary>
        private static class ListenerCache
        {
            public static Action<EventBattleBegin> BattleBeginListener;
            public static Action<EventBattleStartRound> BattleStartRoundListener;
            public static Action<EventBattleStateChanged> BattleStateChangedListener;
            public static Action<EventCombatInputStateChanged> CombatInputStateChangedListener;
            public static Action<EventSkillSelectionChanged> SkillSelectionChangedListener;
            public static Action<EventSkillTargetSelected> SkillTargetSelectedListener;
            public static Action<EventBattlePass> BattlePassListener;
            public static Action<EventBattleResult> BattleResultListener;
        }
    }
}

/*
 * Turns combat events from the game's EventManager, plus skill presentation data, into short
 * localized sentences and passes them to ScreenReaderService.Say. RegisterListeners subscribes
 * every handler and UnregisterListeners removes them. Each handler first checks for combat mode
 * and filters out events the game would not show as pop text. It then resolves actor, token, buff,
 * DoT or resist names through layered lookups and hands a dedupe key and a message to
 * SayCombatFeedback. Shared static state drops repeats: the last spoken key, per-actor token
 * suppression counts that link reactive consumes to later removals, and two guid sets that stop a
 * death being spoken twice. Callers bracket battle teardown with EnterBattleEndCleanup and
 * ExitBattleEndCleanup, which mutes removal announcements and clears suppression state when the
 * outermost bracket closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Assets.Code.Actor.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Events;
using Assets.Code.Buff;
using Assets.Code.Buff.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Events;
using Assets.Code.Dot;
using Assets.Code.Dot.Events;
using Assets.Code.Duration;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Token.Events;
using Assets.Code.Utils;
using AccessibilityAnnouncements;
using Diagnostics;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.Localization;

namespace AltarAccessibility
{
    /// <summary>
    /// Static class: one set of dedupe and suppression state serves every handler. That state
    /// survives across battles unless RegisterListeners, UnregisterListeners or
    /// ExitBattleEndCleanup clears it.
    /// </summary>
    internal static class CombatEventAnnouncer
    {
        /// <summary>
        /// Counts of pending suppressions, keyed by actor guid plus token id as built by
        /// BuildSuppressedActorSourceKey. OnTokenConsumed adds one per announced reactive consume,
        /// and OnTokenRemoved spends one to skip a matching removal. It is a count rather than a
        /// set, so two consumes of the same token on one actor silence two later removals.
        /// </summary>
        private static readonly Dictionary<string, int> SuppressedActorSources = new Dictionary<string, int>();
        /// <summary>
        /// Actor guids whose death was first spoken by OnCombatActorDeath. ConsumePendingDeathEvent
        /// removes the guid and drops the skill-result kill text. A second death event for a guid
        /// still in this set is ignored.
        /// </summary>
        private static readonly HashSet<uint> SuppressedDeathEvents = new HashSet<uint>();
        /// <summary>
        /// Actor guids whose kill was already spoken in a skill result. OnCombatActorDeath removes
        /// the guid and stays silent, so each death is voiced once whichever source arrives first.
        /// Adding a guid already present fails, which also blocks a second skill-result kill for
        /// the same actor until a death event clears it.
        /// </summary>
        private static readonly HashSet<uint> PendingDeathEvents = new HashSet<uint>();
        /// <summary>
        /// Prevents double subscription: RegisterListeners and UnregisterListeners both return
        /// early when already in the requested state.
        /// </summary>
        private static bool s_subscribed;
        /// <summary>
        /// Holds the dedupe key of the last spoken announcement, not its text. SayCombatFeedback
        /// drops a message whose key equals it, so only back-to-back repeats are suppressed. Any
        /// other announcement in between lets the same key be spoken again.
        /// </summary>
        private static string s_lastMessage;
        /// <summary>
        /// Running number stamped on each debug event line by LogEventToken. It is reset to zero on
        /// register and unregister, so numbering restarts at 1.
        /// </summary>
        private static int s_eventLogSequence;
        /// <summary>
        /// Nesting depth of battle-end cleanup brackets. While it is above zero, token and buff
        /// removal announcements are skipped. Because it is a counter, overlapping Enter/Exit pairs
        /// keep the window open until the last one closes.
        /// </summary>
        private static int s_battleEndCleanupDepth;

        /// <summary>
        /// Subscribes all handlers once and resets log numbering, cleanup depth and every
        /// suppression collection, so leftover state cannot silence new events. s_lastMessage is
        /// not touched here; UnregisterListeners already clears it.
        /// </summary>
        public static void RegisterListeners()
        {
            if (s_subscribed)
            {
                return;
            }

            // This list must match the RemoveListener calls in UnregisterListeners one for one. A
            // handler added only here would keep firing after unregistering.
            EventManager.AddListener<EventTokenAdded>(OnTokenAdded);
            EventManager.AddListener<EventTokenConsumed>(OnTokenConsumed);
            EventManager.AddListener<EventTokenRemoved>(OnTokenRemoved);
            EventManager.AddListener<EventTokenNegated>(OnTokenNegated);
            EventManager.AddListener<EventTokenReplaced>(OnTokenReplaced);
            EventManager.AddListener<EventBuffAdded>(OnBuffAdded);
            EventManager.AddListener<EventBuffRemoved>(OnBuffRemoved);
            EventManager.AddListener<EventDotAdded>(OnDotAdded);
            EventManager.AddListener<EventDotApplied>(OnDotApplied);
            EventManager.AddListener<EventDotRemoved>(OnDotRemoved);
            EventManager.AddListener<EventActorResist>(OnActorResist);
            EventManager.AddListener<EventStressDamage>(OnStressDamage);
            EventManager.AddListener<EventStressHeal>(OnStressHeal);
            EventManager.AddListener<EventActorHealthDamage>(OnActorHealthDamage);
            EventManager.AddListener<EventActorHealthHeal>(OnActorHealthHeal);
            EventManager.AddListener<EventActorOverstress>(OnActorOverstress);
            EventManager.AddListener<EventActorSurviveDeathsDoor>(OnActorSurviveDeathsDoor);
            EventManager.AddListener<EventCombatActorDeath>(OnCombatActorDeath);
            s_eventLogSequence = 0;
            s_battleEndCleanupDepth = 0;
            SuppressedActorSources.Clear();
            SuppressedDeathEvents.Clear();
            PendingDeathEvents.Clear();
            s_subscribed = true;
            ModLog.LogNotice(DebugLogKeys.ActorTextHookSubscribed);
        }

        /// <summary>
        /// Removes every handler added by RegisterListeners and clears all shared state, including
        /// the last spoken key, so a later RegisterListeners starts fresh. It does nothing when not
        /// subscribed.
        /// </summary>
        public static void UnregisterListeners()
        {
            if (!s_subscribed)
            {
                return;
            }

            EventManager.RemoveListener<EventTokenAdded>(OnTokenAdded);
            EventManager.RemoveListener<EventTokenConsumed>(OnTokenConsumed);
            EventManager.RemoveListener<EventTokenRemoved>(OnTokenRemoved);
            EventManager.RemoveListener<EventTokenNegated>(OnTokenNegated);
            EventManager.RemoveListener<EventTokenReplaced>(OnTokenReplaced);
            EventManager.RemoveListener<EventBuffAdded>(OnBuffAdded);
            EventManager.RemoveListener<EventBuffRemoved>(OnBuffRemoved);
            EventManager.RemoveListener<EventDotAdded>(OnDotAdded);
            EventManager.RemoveListener<EventDotApplied>(OnDotApplied);
            EventManager.RemoveListener<EventDotRemoved>(OnDotRemoved);
            EventManager.RemoveListener<EventActorResist>(OnActorResist);
            EventManager.RemoveListener<EventStressDamage>(OnStressDamage);
            EventManager.RemoveListener<EventStressHeal>(OnStressHeal);
            EventManager.RemoveListener<EventActorHealthDamage>(OnActorHealthDamage);
            EventManager.RemoveListener<EventActorHealthHeal>(OnActorHealthHeal);
            EventManager.RemoveListener<EventActorOverstress>(OnActorOverstress);
            EventManager.RemoveListener<EventActorSurviveDeathsDoor>(OnActorSurviveDeathsDoor);
            EventManager.RemoveListener<EventCombatActorDeath>(OnCombatActorDeath);
            s_lastMessage = null;
            s_eventLogSequence = 0;
            s_battleEndCleanupDepth = 0;
            SuppressedActorSources.Clear();
            SuppressedDeathEvents.Clear();
            PendingDeathEvents.Clear();
            s_subscribed = false;
            ModLog.LogNotice(DebugLogKeys.ActorTextHookUnsubscribed);
        }

        /// <summary>
        /// Opens a cleanup bracket. Calls may nest, and each must be matched by
        /// ExitBattleEndCleanup. The depth is read only through IsBattleEndCleanupActive, which
        /// OnTokenRemoved and OnBuffRemoved check.
        /// </summary>
        public static void EnterBattleEndCleanup()
        {
            s_battleEndCleanupDepth++;
        }

        /// <summary>
        /// Closes one cleanup bracket. An exit with no matching enter logs a warning instead of
        /// driving the depth negative. Whenever the depth ends at zero, including after such an
        /// unbalanced call, all three suppression collections are cleared so consume counts and
        /// death guids cannot carry into the next battle. Example: Enter, Enter, Exit leaves depth
        /// 1 and keeps the state; the next Exit reaches 0 and clears it.
        /// </summary>
        public static void ExitBattleEndCleanup()
        {
            if (s_battleEndCleanupDepth > 0)
            {
                s_battleEndCleanupDepth--;
            }
            else
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextBattleCleanupUnbalanced);
            }

            if (s_battleEndCleanupDepth == 0)
            {
                SuppressedActorSources.Clear();
                SuppressedDeathEvents.Clear();
                PendingDeathEvents.Clear();
            }
        }

        /// <summary>
        /// Builds one combined announcement for a skill use. Each ActorResult adds zero or more
        /// sentences through AppendSkillResult, and AnnounceSkillPresentation joins them with the
        /// segment separator. Nothing happens outside combat or when data or its result list is
        /// null.
        /// </summary>
        public static void OnSkillPerformed(SkillPresentationData data)
        {
            if (!IsCombatMode() || data == null || data.SkillResults == null)
            {
                return;
            }

            // Performer and skill names are resolved once and reused for every result. The second
            // argument to GetSkillDisplayName only labels warning logs.
            string performerName = GetActorDisplayName(data.PerformerGuid, LocoKeys.AccessibilityActorPlayer);
            string skillName = GetSkillDisplayName(data.SkillId, LocoKeys.AccessibilityTokenSkill);
            List<string> anyCoalescableMessage = new List<string>();
            IReadOnlyList<ActorResult> anySkillResults = data.SkillResults;
            for (int i = 0; i < anySkillResults.Count; i++)
            {
                AppendSkillResult(anyCoalescableMessage, anySkillResults[i], performerName, skillName);
            }

            // The key holds only the performer guid and the skill id, not the outcomes. If the
            // same performer repeats the same skill right after its own announcement, with nothing
            // spoken in between, SayCombatFeedback drops the repeat.
            AnnounceSkillPresentation(
                LocoKeys.AccessibilitySkillPresentationPrefix + data.PerformerGuid.ToString() + LocoKeys.AccessibilityActorTextMessageKeySeparator + data.SkillId,
                anyCoalescableMessage);
        }

        /// <summary>
        /// Turns one result into sentences in a fixed order. Null results and actor-spawn results
        /// add nothing. A miss or a dodge adds one sentence and ends the result. Otherwise the
        /// damage, heal, Death's Door and kill checks are independent, so one result can add
        /// several sentences, for example damage plus Death's Door.
        /// </summary>
        private static void AppendSkillResult(List<string> anyCoalescableMessage, ActorResult anySkillResult, string anyPerformerName, string anySkillName)
        {
            if (anySkillResult == null || anySkillResult.m_Type == ResultType.SpawnActorResult)
            {
                return;
            }

            string targetName = GetActorDisplayName(anySkillResult.m_TargetActorGuid, LocoKeys.AccessibilityActorTarget);
            // The miss sentence names the performer and the skill, while the dodge sentence below
            // names the target.
            if (anySkillResult.IsMiss)
            {
                AppendMessage(anyCoalescableMessage, Loc.Get(LocoKeys.AccessibilitySkillMiss, SanitizeDisplayText(anyPerformerName, LocoKeys.AccessibilityActorPlayer), SanitizeDisplayText(anySkillName, LocoKeys.AccessibilityTokenSkill)));
                return;
            }

            if (anySkillResult.IsDodge)
            {
                AppendMessage(anyCoalescableMessage, Loc.Get(LocoKeys.AccessibilitySkillDodge, SanitizeDisplayText(targetName, LocoKeys.AccessibilityActorTarget)));
                return;
            }

            // Damage is spoken when the result is flagged damaging or its base pop-text damage is
            // positive. The number spoken is always HealthDamage, not the base pop-text value.
            // Crit, block and combo markers go into a suffix.
            if (anySkillResult.IsDamaging || anySkillResult.PopTextBaseHealthDamage > 0f)
            {
                AppendMessage(anyCoalescableMessage, AddCombatSuffix(Loc.Get(LocoKeys.AccessibilitySkillDamage, SanitizeDisplayText(targetName, LocoKeys.AccessibilityActorTarget), FormatAmount(anySkillResult.HealthDamage)), BuildDamageSuffix(anySkillResult)));
            }

            if (anySkillResult.IsHealthHeal)
            {
                AppendMessage(anyCoalescableMessage, AddCombatSuffix(Loc.Get(LocoKeys.AccessibilitySkillHeal, SanitizeDisplayText(targetName, LocoKeys.AccessibilityActorTarget), FormatAmount(anySkillResult.HealthHeal)), BuildHealSuffix(anySkillResult)));
            }

            if (anySkillResult.IsEnteringDeathsDoor)
            {
                AppendMessage(anyCoalescableMessage, Loc.Get(LocoKeys.AccessibilitySkillDeathsDoor, SanitizeDisplayText(targetName, LocoKeys.AccessibilityActorTarget)));
            }

            // The && order matters: ConsumePendingDeathEvent changes the death sets, so it must
            // run only for results that are kills.
            if (anySkillResult.IsKill && ConsumePendingDeathEvent(anySkillResult.m_TargetActorGuid))
            {
                AppendMessage(anyCoalescableMessage, Loc.Get(LocoKeys.AccessibilitySkillKill, SanitizeDisplayText(targetName, LocoKeys.AccessibilityActorTarget)));
            }
        }

        /// <summary>
        /// Decides whether a skill-result kill may be spoken. If OnCombatActorDeath already spoke
        /// this guid, the guid is removed from SuppressedDeathEvents and false is returned.
        /// Otherwise the guid is marked pending so the later death event stays quiet. HashSet.Add
        /// returns false when the guid is already pending, so a second kill for the same guid
        /// before its death event is also silent.
        /// </summary>
        private static bool ConsumePendingDeathEvent(uint anyActorGuid)
        {
            if (SuppressedDeathEvents.Remove(anyActorGuid))
            {
                ModLog.LogNotice(string.Format(DebugLogKeys.ActorTextDeathSuppressedSameActor, anyActorGuid));
                return false;
            }

            return PendingDeathEvents.Add(anyActorGuid);
        }

        /// <summary>
        /// Strips trailing ideographic and ASCII full stops before appending the suffix, so the
        /// suffix follows the sentence body. TrimEnd removes the whole trailing run, so a message
        /// ending in two dots loses both. A blank suffix returns the message untouched, punctuation
        /// included.
        /// </summary>
        private static string AddCombatSuffix(string anyMessage, string anySuffix)
        {
            if (string.IsNullOrWhiteSpace(anySuffix))
            {
                return anyMessage;
            }

            return anyMessage.TrimEnd('。', '.') + anySuffix;
        }

        /// <summary>
        /// Announces a token gained by an actor when the event is valid for pop text. If no display
        /// name resolves, only a warning is logged. The key includes the add amount, so gains of
        /// different amounts are never merged by the dedupe.
        /// </summary>
        private static void OnTokenAdded(EventTokenAdded anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || !anyEvent.m_IsPopTextValid || string.IsNullOrWhiteSpace(anyEvent.m_TokenId))
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorPlayer);
            string tokenName = GetTokenDisplayName(anyEvent.m_TokenId);
            if (string.IsNullOrWhiteSpace(tokenName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextTokenNameFallback + anyEvent.m_TokenId);
                return;
            }

            string messageKey = LocoKeys.AccessibilityPopTextTokenAddedPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_TokenId + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_AddAmount;
            SayCombatFeedback(messageKey, Loc.Get(LocoKeys.AccessibilityPopTextTokenAdded, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), tokenName));
        }

        /// <summary>
        /// Announces a buff applied to a target when both the event's source type and the buff
        /// allow pop text. The key uses the target guid and the event source id.
        /// </summary>
        private static void OnBuffAdded(EventBuffAdded anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.Buff == null || !anyEvent.SourceType.m_IsPopTextEligible || !anyEvent.Buff.m_showPopText)
            {
                return;
            }

            string buffName = GetBuffDisplayName(anyEvent.Buff);
            if (string.IsNullOrWhiteSpace(buffName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextBuffNameFallback + anyEvent.SourceId);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.TargetActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityPopTextBuffAddedPrefix + anyEvent.TargetActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.SourceId, Loc.Get(LocoKeys.AccessibilityPopTextBuffAdded, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), buffName));
        }

        /// <summary>
        /// In debug mode every consume is logged before filtering. Only REACTIVE consumes of tokens
        /// that are eligible and flagged to show consume pop text are announced.
        /// </summary>
        private static void OnTokenConsumed(EventTokenConsumed anyEvent)
        {
            LogTokenConsumeEvent(anyEvent);

            if (!IsCombatMode() || anyEvent == null || anyEvent.m_TokenConsumeType != TokenConsumeType.REACTIVE || string.IsNullOrWhiteSpace(anyEvent.m_TokenId))
            {
                return;
            }

            TokenDefinition tokenDefinition = GetTokenDefinition(anyEvent.m_TokenId);
            if (!IsTokenEligibleForAnnouncement(tokenDefinition) || !tokenDefinition.m_ShowConsumePopText)
            {
                return;
            }

            string tokenName = GetTokenDisplayName(anyEvent.m_TokenId);
            if (string.IsNullOrWhiteSpace(tokenName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextTokenNameFallback + anyEvent.m_TokenId);
                return;
            }

            // Recorded only after the name resolves, that is, only when this consume will be
            // spoken. OnTokenRemoved then skips one later removal of the same token on the same
            // actor.
            AddSuppressedActorSource(anyEvent.m_ActorGuid, anyEvent.m_TokenId);

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorPlayer);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextTokenConsumedPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_TokenId, Loc.Get(LocoKeys.AccessibilityPopTextTokenConsumed, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), tokenName));
        }

        /// <summary>
        /// Announces a token leaving an actor unless battle-end cleanup is active, the token is
        /// ineligible or unnamed, or a recorded reactive consume covers it. The event carries the
        /// TokenDefinition itself, so no library lookup is needed.
        /// </summary>
        private static void OnTokenRemoved(EventTokenRemoved anyEvent)
        {
            LogTokenRemoveEvent(anyEvent);

            if (!IsCombatMode() || IsBattleEndCleanupActive || anyEvent == null || anyEvent.Actor == null || !IsTokenEligibleForAnnouncement(anyEvent.Token))
            {
                return;
            }

            string tokenId = anyEvent.Token.m_Id;
            // Checked before the name lookup, so a covered removal always spends its suppression
            // count even when the name would not resolve.
            if (ConsumeSuppressedActorSource(anyEvent.Actor.ActorGuid, tokenId))
            {
                ModLog.LogNotice(string.Format(DebugLogKeys.ActorTextTokenRemoveSuppressedDuplicateActorToken, anyEvent.Actor.ActorGuid, tokenId));
                return;
            }

            string tokenName = GetTokenDisplayName(tokenId);
            if (string.IsNullOrWhiteSpace(tokenName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextTokenNameFallback + tokenId);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.Actor.ActorGuid, LocoKeys.AccessibilityActorPlayer);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextTokenRemovedPrefix + anyEvent.Actor.ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + tokenId, Loc.Get(LocoKeys.AccessibilityPopTextTokenRemoved, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), tokenName));
        }

        /// <summary>
        /// Announces one token cancelling another. Both the cause token and the negated token must
        /// be eligible and named, or nothing is said. The key puts the negated id before the cause
        /// id; the message arguments are actor, negated name, then cause name.
        /// </summary>
        private static void OnTokenNegated(EventTokenNegated anyEvent)
        {
            LogTokenNegateEvent(anyEvent);

            if (!IsCombatMode() || anyEvent == null || !anyEvent.m_IsPopTextValid || string.IsNullOrWhiteSpace(anyEvent.m_CauseTokenId) || string.IsNullOrWhiteSpace(anyEvent.m_NegatedTokenId))
            {
                return;
            }

            TokenDefinition causeTokenDefinition = GetTokenDefinition(anyEvent.m_CauseTokenId);
            TokenDefinition negatedTokenDefinition = GetTokenDefinition(anyEvent.m_NegatedTokenId);
            if (!IsTokenEligibleForAnnouncement(causeTokenDefinition) || !IsTokenEligibleForAnnouncement(negatedTokenDefinition))
            {
                return;
            }

            string causeTokenName = GetTokenDisplayName(anyEvent.m_CauseTokenId);
            string negatedTokenName = GetTokenDisplayName(anyEvent.m_NegatedTokenId);
            if (string.IsNullOrWhiteSpace(causeTokenName) || string.IsNullOrWhiteSpace(negatedTokenName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextPopTextNameFallback + anyEvent.m_CauseTokenId + DebugLogKeys.ActorTextTokenNegatedSeparator + anyEvent.m_NegatedTokenId);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorPlayer);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextTokenNegatedPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_NegatedTokenId + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_CauseTokenId, Loc.Get(LocoKeys.AccessibilityPopTextTokenNegated, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), negatedTokenName, causeTokenName));
        }

        /// <summary>
        /// Same pattern for one token replaced by another. Both the removed token and the added
        /// token must be eligible and named. The warning joins the two ids with the arrow constant.
        /// </summary>
        private static void OnTokenReplaced(EventTokenReplaced anyEvent)
        {
            LogTokenReplaceEvent(anyEvent);

            if (!IsCombatMode() || anyEvent == null || !anyEvent.m_IsPopTextValid || string.IsNullOrWhiteSpace(anyEvent.m_ReplaceRemoveTokenId) || string.IsNullOrWhiteSpace(anyEvent.m_ReplaceAddTokenId))
            {
                return;
            }

            TokenDefinition removeTokenDefinition = GetTokenDefinition(anyEvent.m_ReplaceRemoveTokenId);
            TokenDefinition addTokenDefinition = GetTokenDefinition(anyEvent.m_ReplaceAddTokenId);
            if (!IsTokenEligibleForAnnouncement(removeTokenDefinition) || !IsTokenEligibleForAnnouncement(addTokenDefinition))
            {
                return;
            }

            string removeTokenName = GetTokenDisplayName(anyEvent.m_ReplaceRemoveTokenId);
            string addTokenName = GetTokenDisplayName(anyEvent.m_ReplaceAddTokenId);
            if (string.IsNullOrWhiteSpace(removeTokenName) || string.IsNullOrWhiteSpace(addTokenName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextPopTextNameFallback + anyEvent.m_ReplaceRemoveTokenId + LocoKeys.AccessibilityArrow + anyEvent.m_ReplaceAddTokenId);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorPlayer);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextTokenReplacedPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_ReplaceRemoveTokenId + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_ReplaceAddTokenId, Loc.Get(LocoKeys.AccessibilityPopTextTokenReplaced, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), removeTokenName, addTokenName));
        }

        /// <summary>
        /// Announces a buff ending unless battle-end cleanup is active or the buff fails
        /// IsBuffEligibleForAnnouncement. Unlike OnBuffAdded, the key uses the buff id rather than
        /// the event source id.
        /// </summary>
        private static void OnBuffRemoved(EventBuffRemoved anyEvent)
        {
            LogBuffRemoveEvent(anyEvent);

            if (!IsCombatMode() || IsBattleEndCleanupActive || anyEvent == null || !IsBuffEligibleForAnnouncement(anyEvent.Buff))
            {
                return;
            }

            string buffName = GetBuffDisplayName(anyEvent.Buff);
            if (string.IsNullOrWhiteSpace(buffName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextBuffNameFallback + anyEvent.Buff.m_Id + DebugLogKeys.ActorTextEventSourceId + anyEvent.SourceId);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextBuffRemovedPrefix + anyEvent.ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.Buff.m_Id, Loc.Get(LocoKeys.AccessibilityPopTextBuffRemoved, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), buffName));
        }

        /// <summary>
        /// The Log* helpers run only in debug mode during combat and write one line per event,
        /// including events the announcers later filter out. Each helper resolves names itself,
        /// separately from the announcement path.
        /// </summary>
        private static void LogTokenConsumeEvent(EventTokenConsumed anyEvent)
        {
            if (!ModLog.DebugMode || !IsCombatMode() || anyEvent == null)
            {
                return;
            }

            string tokenId = anyEvent.m_TokenId;
            LogEventToken(DebugLogKeys.ActorTextTokenEvent, anyEvent.m_ActorGuid, tokenId, GetTokenDisplayName(tokenId), DebugLogKeys.ActorTextTokenEventType + anyEvent.m_TokenConsumeType);
        }

        private static void LogTokenRemoveEvent(EventTokenRemoved anyEvent)
        {
            if (!ModLog.DebugMode || !IsCombatMode() || anyEvent == null)
            {
                return;
            }

            // A null actor or token is logged as guid 0 and an empty id instead of being
            // dereferenced.
            uint actorGuid = anyEvent.Actor != null ? anyEvent.Actor.ActorGuid : 0;
            string tokenId = anyEvent.Token != null ? anyEvent.Token.m_Id : string.Empty;
            LogEventToken(DebugLogKeys.ActorTextTokenRemoveEvent, actorGuid, tokenId, GetTokenDisplayName(tokenId), DebugLogKeys.ActorTextTokenEventSource + anyEvent.Source + DebugLogKeys.ActorTextEventSourceId + FormatLogText(anyEvent.SourceId) + DebugLogKeys.ActorTextEventSourceActor + anyEvent.SourceActorGuid + DebugLogKeys.ActorTextEventLockedTeamPosition + anyEvent.IsLockedTeamPosition);
        }

        private static void LogTokenNegateEvent(EventTokenNegated anyEvent)
        {
            if (!ModLog.DebugMode || !IsCombatMode() || anyEvent == null)
            {
                return;
            }

            string causeTokenName = GetTokenDisplayName(anyEvent.m_CauseTokenId);
            string negatedTokenName = GetTokenDisplayName(anyEvent.m_NegatedTokenId);
            LogEventToken(DebugLogKeys.ActorTextTokenNegateEvent, anyEvent.m_ActorGuid, anyEvent.m_NegatedTokenId, negatedTokenName, DebugLogKeys.ActorTextCauseToken + FormatLogText(anyEvent.m_CauseTokenId) + DebugLogKeys.ActorTextCauseTokenName + FormatLogText(causeTokenName) + DebugLogKeys.ActorTextEventSource + anyEvent.m_SourceType + DebugLogKeys.ActorTextEventSourceId + FormatLogText(anyEvent.m_SourceId) + DebugLogKeys.ActorTextPopTextValid + anyEvent.m_IsPopTextValid + DebugLogKeys.ActorTextEventUiValid + anyEvent.m_IsUiValid + DebugLogKeys.ActorTextEventLockedTeamPosition + anyEvent.m_IsLockedTeamPosition);
        }

        private static void LogTokenReplaceEvent(EventTokenReplaced anyEvent)
        {
            if (!ModLog.DebugMode || !IsCombatMode() || anyEvent == null)
            {
                return;
            }

            string removeTokenName = GetTokenDisplayName(anyEvent.m_ReplaceRemoveTokenId);
            string addTokenName = GetTokenDisplayName(anyEvent.m_ReplaceAddTokenId);
            // The id field and the name field each hold the removed and added values joined by the
            // ReplaceToken separator, so one replace stays on one line.
            LogEventToken(DebugLogKeys.ActorTextTokenReplaceEvent, anyEvent.m_ActorGuid, anyEvent.m_ReplaceRemoveTokenId + DebugLogKeys.ActorTextReplaceToken + anyEvent.m_ReplaceAddTokenId, removeTokenName + DebugLogKeys.ActorTextReplaceToken + addTokenName, DebugLogKeys.ActorTextCauseToken + FormatLogText(anyEvent.m_CauseTokenId) + DebugLogKeys.ActorTextCauseTokenName + FormatLogText(GetTokenDisplayName(anyEvent.m_CauseTokenId)) + DebugLogKeys.ActorTextEventSource + anyEvent.m_SourceType + DebugLogKeys.ActorTextEventSourceId + FormatLogText(anyEvent.m_SourceId) + DebugLogKeys.ActorTextPopTextValid + anyEvent.m_IsPopTextValid + DebugLogKeys.ActorTextEventUiValid + anyEvent.m_IsUiValid + DebugLogKeys.ActorTextEventLockedTeamPosition + anyEvent.m_IsLockedTeamPosition);
        }

        private static void LogBuffRemoveEvent(EventBuffRemoved anyEvent)
        {
            if (!ModLog.DebugMode || !IsCombatMode() || anyEvent == null)
            {
                return;
            }

            string buffId = anyEvent.Buff != null ? anyEvent.Buff.m_Id : string.Empty;
            string buffName = anyEvent.Buff != null ? GetBuffDisplayName(anyEvent.Buff) : string.Empty;
            // showPopText is logged as false when the buff is null.
            LogEventToken(DebugLogKeys.ActorTextBuffRemoveEvent, anyEvent.ActorGuid, buffId, buffName, DebugLogKeys.ActorTextTokenEventSource + anyEvent.Source + DebugLogKeys.ActorTextEventSourceId + FormatLogText(anyEvent.SourceId) + DebugLogKeys.ActorTextEventSourceActor + anyEvent.SourceActorGuid + DebugLogKeys.ActorTextEventShowPopText + (anyEvent.Buff != null && anyEvent.Buff.m_showPopText));
        }

        /// <summary>
        /// Shared debug line writer: it bumps the sequence number, resolves the actor name, and
        /// concatenates fixed fields with the caller's detail text. Every free-text field goes
        /// through FormatLogText; the detail string is built by the caller.
        /// </summary>
        private static void LogEventToken(string anyEventName, uint anyActorGuid, string anyTokenId, string anyTokenName, string anyEventDetail)
        {
            s_eventLogSequence++;
            string localizedActorName = GetActorDisplayName(anyActorGuid, LocoKeys.AccessibilityActorPlayer);
            ModLog.LogNotice(DebugLogKeys.ActorTextEventSequence + s_eventLogSequence + DebugLogKeys.ActorTextEventNameSeparator + anyEventName + DebugLogKeys.ActorTextEventActorPrefix + anyActorGuid + DebugLogKeys.ActorTextEventActorName + FormatLogText(localizedActorName) + DebugLogKeys.ActorTextEventTokenId + FormatLogText(anyTokenId) + DebugLogKeys.ActorTextEventTokenName + FormatLogText(anyTokenName) + LocoKeys.AccessibilityActorTextImplicitListSeparator + anyEventDetail);
        }

        /// <summary>
        /// Normalizes a value for one log line. Blank text becomes the empty-log placeholder,
        /// carriage returns and line feeds become spaces, and double quotes become single quotes,
        /// so one event never spans several lines.
        /// </summary>
        private static string FormatLogText(string anyText)
        {
            string sanitizedText = TextSanitizer.ForLog(anyText);
            if (string.IsNullOrWhiteSpace(sanitizedText))
            {
                return LocoKeys.AccessibilityActorTextEmptyLogText;
            }

            return sanitizedText.Replace('\r', ' ').Replace('\n', ' ').Replace('"', '\'');
        }

        /// <summary>
        /// True while at least one battle-end cleanup bracket is open.
        /// </summary>
        private static bool IsBattleEndCleanupActive
        {
            get
            {
                return s_battleEndCleanupDepth > 0;
            }
        }

        /// <summary>
        /// A token is announceable only when its definition exists, is not hidden and is set to
        /// show its name. A null definition from a failed lookup counts as ineligible.
        /// </summary>
        private static bool IsTokenEligibleForAnnouncement(TokenDefinition anyTokenDefinition)
        {
            return anyTokenDefinition != null && !anyTokenDefinition.IsHidden && anyTokenDefinition.ShowName;
        }

        /// <summary>
        /// A buff must exist, be visible, allow pop text and be eligible for the combat UI. Buffs
        /// with the SKILL_CALCULATE or TOKEN_CALCULATE_DAMAGE duration type are excluded even when
        /// all those flags pass.
        /// </summary>
        private static bool IsBuffEligibleForAnnouncement(BuffDefinition anyBuffDefinition)
        {
            if (anyBuffDefinition == null || !anyBuffDefinition.m_IsVisible || !anyBuffDefinition.m_showPopText || !anyBuffDefinition.IsEligibleToShowAsCombatUi)
            {
                return false;
            }

            return anyBuffDefinition.DurationType != DurationType.SKILL_CALCULATE && anyBuffDefinition.DurationType != DurationType.TOKEN_CALCULATE_DAMAGE;
        }

        /// <summary>
        /// Looks up a definition in the token library singleton. A blank id or a missing library
        /// yields null, which IsTokenEligibleForAnnouncement treats as ineligible.
        /// </summary>
        private static TokenDefinition GetTokenDefinition(string anyTokenId)
        {
            if (string.IsNullOrWhiteSpace(anyTokenId))
            {
                return null;
            }

            Library<string, TokenDefinition> tokenLibrary = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance;
            if (tokenLibrary == null)
            {
                return null;
            }

            return tokenLibrary.GetLibraryElement(anyTokenId);
        }

        /// <summary>
        /// Increments the count for this actor and token. TryGetValue leaves the count at 0 for a
        /// new key, so the first consume stores 1.
        /// </summary>
        private static void AddSuppressedActorSource(uint anyActorGuid, string anyTokenId)
        {
            string suppressionKey = BuildSuppressedActorSourceKey(anyActorGuid, anyTokenId);
            int suppressionCount;
            SuppressedActorSources.TryGetValue(suppressionKey, out suppressionCount);
            SuppressedActorSources[suppressionKey] = suppressionCount + 1;
        }

        /// <summary>
        /// Spends one suppression if any remains. Example: two reactive consumes store 2. The first
        /// removal lowers it to 1 and returns true, and the second removes the key and returns
        /// true. A third returns false, so that removal is announced.
        /// </summary>
        private static bool ConsumeSuppressedActorSource(uint anyActorGuid, string anyTokenId)
        {
            string suppressionKey = BuildSuppressedActorSourceKey(anyActorGuid, anyTokenId);
            int suppressionCount;
            if (!SuppressedActorSources.TryGetValue(suppressionKey, out suppressionCount) || suppressionCount <= 0)
            {
                return false;
            }

            if (suppressionCount == 1)
            {
                SuppressedActorSources.Remove(suppressionKey);
            }
            else
            {
                SuppressedActorSources[suppressionKey] = suppressionCount - 1;
            }

            return true;
        }

        /// <summary>
        /// The guid is formatted with the invariant culture, so the same actor always yields the
        /// same key string for AddSuppressedActorSource and ConsumeSuppressedActorSource.
        /// </summary>
        private static string BuildSuppressedActorSourceKey(uint anyActorGuid, string anyTokenId)
        {
            return anyActorGuid.ToString(CultureInfo.InvariantCulture) + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyTokenId;
        }

        /// <summary>
        /// Announces a DoT placed on an actor when its source type allows pop text. The DoT type
        /// string serves both as the name lookup input and as part of the key.
        /// </summary>
        private static void OnDotAdded(EventDotAdded anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_Actor == null || anyEvent.m_DotDefinition == null || !anyEvent.m_SourceType.m_IsPopTextEligible)
            {
                return;
            }

            string dotName = GetDotDisplayName(anyEvent.m_DotDefinition.m_Type);
            if (string.IsNullOrWhiteSpace(dotName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextDotNameFallback + anyEvent.m_DotDefinition.m_Type);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_Actor.ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityPopTextDotAddedPrefix + anyEvent.m_Actor.ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_DotDefinition.m_Type, Loc.Get(LocoKeys.AccessibilityPopTextDotAdded, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), dotName));
        }

        /// <summary>
        /// Announces a DoT tick using the larger magnitude of its health and stress change.
        /// Example: HealthChange -4 and StressChange 0 give 4; -3 and 6 give 6. A tick with both
        /// changes zero says nothing. The formatted amount is part of the key, so consecutive equal
        /// ticks on the same actor and DoT type collapse into one, while different sizes are each
        /// spoken.
        /// </summary>
        private static void OnDotApplied(EventDotApplied anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_effectApplyCombinedResult == null || string.IsNullOrWhiteSpace(anyEvent.m_dotType))
            {
                return;
            }

            float dotAmount = Math.Max(Math.Abs(anyEvent.m_effectApplyCombinedResult.HealthChange), Math.Abs(anyEvent.m_effectApplyCombinedResult.StressChange));
            if (dotAmount <= 0f)
            {
                return;
            }

            string dotName = GetDotDisplayName(anyEvent.m_dotType);
            if (string.IsNullOrWhiteSpace(dotName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextDotNameFallback + anyEvent.m_dotType);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_actorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextDotAppliedPrefix + anyEvent.m_actorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_dotType + LocoKeys.AccessibilityActorTextMessageKeySeparator + FormatAmount(dotAmount), Loc.Get(LocoKeys.AccessibilityPopTextDotApplied, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), dotName, FormatAmount(dotAmount)));
        }

        /// <summary>
        /// Announces a DoT ending, under the same checks as OnDotAdded.
        /// </summary>
        private static void OnDotRemoved(EventDotRemoved anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.Actor == null || anyEvent.Dot == null || !anyEvent.Source.m_IsPopTextEligible)
            {
                return;
            }

            string dotName = GetDotDisplayName(anyEvent.Dot.m_Type);
            if (string.IsNullOrWhiteSpace(dotName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextDotNameFallback + anyEvent.Dot.m_Type);
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.Actor.ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextDotRemovedPrefix + anyEvent.Actor.ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.Dot.m_Type, Loc.Get(LocoKeys.AccessibilityPopTextDotRemoved, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), dotName));
        }

        /// <summary>
        /// Announces a resist roll unless pop text is invalid or the resist id ordinally equals the
        /// none constant. m_IsAlwaysResist picks one of two templates and is also part of the key,
        /// so the two forms for the same actor and resist are deduped separately.
        /// </summary>
        private static void OnActorResist(EventActorResist anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || !anyEvent.m_IsPopTextValid || string.Compare(anyEvent.m_ResistId, LocoKeys.AccessibilityActorResistNone, StringComparison.Ordinal) == 0)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_TargetActorGuid, LocoKeys.AccessibilityActorTarget);
            string resistName = GetResistDisplayName(anyEvent.m_ResistId);
            string messageTemplate = anyEvent.m_IsAlwaysResist ? LocoKeys.AccessibilityPopTextResistAlways : LocoKeys.AccessibilityPopTextResistAttempt;
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextResistPrefix + anyEvent.m_TargetActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_ResistId + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_IsAlwaysResist, Loc.Get(messageTemplate, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), resistName));
        }

        /// <summary>
        /// Any non-zero stress damage is spoken; only an exactly zero amount is skipped.
        /// </summary>
        private static void OnStressDamage(EventStressDamage anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_StressDamageAmount == 0f)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextStressDamagePrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + FormatAmount(anyEvent.m_StressDamageAmount), Loc.Get(LocoKeys.AccessibilityPopTextStressDamage, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), FormatAmount(anyEvent.m_StressDamageAmount)));
        }

        /// <summary>
        /// Zero amounts and stress relief sourced from overstress are not announced.
        /// </summary>
        private static void OnStressHeal(EventStressHeal anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_StressHealAmount == 0f || anyEvent.m_SourceType == SourceType.OVERSTRESS)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextStressHealPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + FormatAmount(anyEvent.m_StressHealAmount), Loc.Get(LocoKeys.AccessibilityPopTextStressHeal, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), FormatAmount(anyEvent.m_StressHealAmount)));
        }

        /// <summary>
        /// Announces direct health damage the game has not already displayed (m_HasDisplayed).
        /// Debug, DoT and overstress sources are skipped; DoT ticks are voiced by OnDotApplied
        /// instead. The sentence reuses the skill-damage template, without crit or block suffixes.
        /// </summary>
        private static void OnActorHealthDamage(EventActorHealthDamage anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_HasDisplayed || anyEvent.m_SourceType == SourceType.DEBUG || anyEvent.m_SourceType == SourceType.DOT || anyEvent.m_SourceType == SourceType.OVERSTRESS)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextDamagePrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + FormatAmount(anyEvent.m_HealthDamage), Loc.Get(LocoKeys.AccessibilitySkillDamage, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), FormatAmount(anyEvent.m_HealthDamage)));
        }

        /// <summary>
        /// Mirrors OnActorHealthDamage for healing, except that overstress-sourced heals are still
        /// announced.
        /// </summary>
        private static void OnActorHealthHeal(EventActorHealthHeal anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null || anyEvent.m_HasDisplayed || anyEvent.m_SourceType == SourceType.DEBUG || anyEvent.m_SourceType == SourceType.DOT)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextHealPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + FormatAmount(anyEvent.m_HealthHeal), Loc.Get(LocoKeys.AccessibilitySkillHeal, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer), FormatAmount(anyEvent.m_HealthHeal)));
        }

        /// <summary>
        /// Announces an actor overstressing and names the overstress outcome when its localized
        /// name resolves. A missing definition or name logs a warning and speaks a generic
        /// fallback. The fallback key holds only the actor guid, so it differs from the key used
        /// when the name resolves.
        /// </summary>
        private static void OnActorOverstress(EventActorOverstress anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null)
            {
                return;
            }

            // Sanitized once here because all three branches below use the name.
            string actorName = SanitizeDisplayText(GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget), LocoKeys.AccessibilityActorPlayer);
            if (anyEvent.m_OverstressDefinition == null)
            {
                ModLog.LogWarning2(string.Format(DebugLogKeys.ActorTextOverstressDefinitionMissing, anyEvent.m_ActorGuid));
                SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextOverstressFallbackPrefix + anyEvent.m_ActorGuid, Loc.Get(LocoKeys.AccessibilityPopTextOverstressFallback, actorName));
                return;
            }

            string overstressName = TryGetLocalizedYokaibitInstanceName(LocoKeys.AccessibilityActorTextOverstressDotNamePrefix + anyEvent.m_OverstressDefinition.m_Id);
            if (string.IsNullOrWhiteSpace(overstressName))
            {
                ModLog.LogWarning2(string.Format(DebugLogKeys.ActorTextOverstressNameMissing, anyEvent.m_ActorGuid, anyEvent.m_OverstressDefinition.m_Id));
                SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextOverstressFallbackPrefix + anyEvent.m_ActorGuid, Loc.Get(LocoKeys.AccessibilityPopTextOverstressFallback, actorName));
                return;
            }

            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextOverstressPrefix + anyEvent.m_ActorGuid + LocoKeys.AccessibilityActorTextMessageKeySeparator + anyEvent.m_OverstressDefinition.m_Id, Loc.Get(LocoKeys.AccessibilityPopTextOverstress, actorName, overstressName));
        }

        private static void OnActorSurviveDeathsDoor(EventActorSurviveDeathsDoor anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null)
            {
                return;
            }

            string actorName = GetActorDisplayName(anyEvent.m_ActorGuid, LocoKeys.AccessibilityActorTarget);
            SayCombatFeedback(LocoKeys.AccessibilityActorTextPopTextDeathsDoorSurvivePrefix + anyEvent.m_ActorGuid, Loc.Get(LocoKeys.AccessibilityPopTextDeathsDoorSurvive, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer)));
        }

        /// <summary>
        /// Announces a combat death once per actor, coordinated with ConsumePendingDeathEvent
        /// through the two guid sets. If the combat actor is null, it logs a warning and speaks a
        /// generic kill sentence keyed by the dying actor's data id, or by the target constant when
        /// that id is null. This path bypasses the guid sets.
        /// </summary>
        private static void OnCombatActorDeath(EventCombatActorDeath anyEvent)
        {
            if (!IsCombatMode() || anyEvent == null)
            {
                return;
            }

            if (anyEvent.m_combatActor == null)
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextDeathActorNull + (anyEvent.m_dyingActorDataId ?? LocoKeys.AccessibilityActorTarget));
                SayCombatFeedback(LocoKeys.AccessibilityActorTextDeathFallbackPrefix + (anyEvent.m_dyingActorDataId ?? LocoKeys.AccessibilityActorTarget), Loc.Get(LocoKeys.AccessibilitySkillKill, Loc.Get(LocoKeys.AccessibilityActorPlayer)));
                return;
            }

            uint anyActorGuid = anyEvent.m_combatActor.GetActorGuid();
            // The kill was already spoken in a skill result: clear the pending mark and stay
            // silent.
            if (PendingDeathEvents.Remove(anyActorGuid))
            {
                ModLog.LogNotice(string.Format(DebugLogKeys.ActorTextDeathSkillAlreadyAnnounced, anyActorGuid));
                return;
            }

            // The first death event for this guid adds it and continues; a repeat finds it present
            // and is dropped. The entry also tells a later skill-result kill to stay quiet.
            if (!SuppressedDeathEvents.Add(anyActorGuid))
            {
                ModLog.LogNotice(string.Format(DebugLogKeys.ActorTextDeathDuplicateSuppressed, anyActorGuid));
                return;
            }

            string actorName = GetActorDisplayName(anyActorGuid, LocoKeys.AccessibilityActorTarget);

            SayCombatFeedback(LocoKeys.AccessibilityActorTextDeathPrefix + anyActorGuid.ToString(), Loc.Get(LocoKeys.AccessibilitySkillKill, SanitizeDisplayText(actorName, LocoKeys.AccessibilityActorPlayer)));
        }

        /// <summary>
        /// Every announcement and debug log checks this, so nothing is spoken or logged outside
        /// combat, even while subscribed.
        /// </summary>
        private static bool IsCombatMode()
        {
            return GameModeMgr.CurrentMode == GameModeType.COMBAT;
        }

        /// <summary>
        /// Thin wrapper over ActorNameFormatter. Callers pass the target or player label as the
        /// fallback here. They then run the result through SanitizeDisplayText with the player
        /// label, so a name that sanitizes to blank is spoken as the localized player label.
        /// </summary>
        private static string GetActorDisplayName(uint anyActorGuid, string anyFallback)
        {
            return ActorNameFormatter.GetActorNameById(anyActorGuid, anyFallback);
        }

        /// <summary>
        /// Returns the localized skill name, or an empty string for a blank id; anyLogContext
        /// appears only in warnings. An unresolved name is still returned after the warning, and
        /// callers substitute a fallback through SanitizeDisplayText.
        /// </summary>
        private static string GetSkillDisplayName(string anySkillId, string anyLogContext)
        {
            if (string.IsNullOrWhiteSpace(anySkillId))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextSkillNameFallback + anyLogContext);
                return string.Empty;
            }

            string localizedSkillName = SkillDescription.GetNameText(anySkillId);
            if (string.IsNullOrWhiteSpace(localizedSkillName))
            {
                ModLog.LogWarning2(DebugLogKeys.ActorTextSkillNameFallback + anyLogContext + DebugLogKeys.ActorTextSkillId + anySkillId);
            }

            return localizedSkillName;
        }

        /// <summary>
        /// Tries three sources in order: the DoT name for the id, the token name, then the
        /// sanitized raw id. Each lookup is rejected when blank or when it contains its own prefix
        /// (DotPrefix or SpottedTokenPrefix, case-insensitive), leaving the raw id as the last
        /// resort.
        /// </summary>
        private static string GetResistDisplayName(string anyResistId)
        {
            string accessibleName = TextSanitizer.ForLog(DotDescription.GetUnglyphedName(anyResistId));
            if (!string.IsNullOrWhiteSpace(accessibleName) && accessibleName.IndexOf(LocoKeys.DotPrefix, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return accessibleName;
            }

            accessibleName = TextSanitizer.ForLog(TokenDescription.GetNameString(anyResistId));
            if (!string.IsNullOrWhiteSpace(accessibleName) && accessibleName.IndexOf(LocoKeys.SpottedTokenPrefix, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return accessibleName;
            }

            return TextSanitizer.ForLog(anyResistId);
        }

        /// <summary>
        /// Resolves a token name through NameLookup, then a localization entry built from
        /// YokaibitInstancePrefix plus the id, then TokenDescription's name. That last result is
        /// discarded if it contains SpottedTokenPrefix. A blank result passes
        /// LooksLikeLeakedDescriptionKey but is still empty, and callers treat empty as unresolved
        /// and log a warning.
        /// </summary>
        private static string GetTokenDisplayName(string anyTokenId)
        {
            string tokenNameKey = NameLookup.GetTokenName(anyTokenId);
            if (!string.IsNullOrWhiteSpace(tokenNameKey))
            {
                return tokenNameKey;
            }

            string instanceTemplateName = TryGetLocalizedYokaibitInstanceName(LocoKeys.YokaibitInstancePrefix + anyTokenId);
            if (!string.IsNullOrWhiteSpace(instanceTemplateName))
            {
                return instanceTemplateName;
            }

            string tokenName = TextSanitizer.ForLog(TokenDescription.GetNameString(anyTokenId));
            if (!LooksLikeLeakedDescriptionKey(tokenName, LocoKeys.SpottedTokenPrefix))
            {
                return tokenName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same layered lookup for DoTs: first localization under DotPrefix plus the type, then the
        /// unglyphed DoT name unless it contains DotPrefix; otherwise empty.
        /// </summary>
        private static string GetDotDisplayName(string anyDotType)
        {
            string dotName = TryGetLocalizedYokaibitInstanceName(LocoKeys.DotPrefix + anyDotType);
            if (!string.IsNullOrWhiteSpace(dotName))
            {
                return dotName;
            }

            dotName = TextSanitizer.ForLog(DotDescription.GetUnglyphedName(anyDotType));
            if (!LooksLikeLeakedDescriptionKey(dotName, LocoKeys.DotPrefix))
            {
                return dotName;
            }

            return string.Empty;
        }

        /// <summary>
        /// The buff's description text is itself tried as a localization key, and a distinct
        /// localized string wins. Otherwise the description text is used, unless it contains the
        /// buff-description or spotted-token prefix, in which case empty is returned.
        /// </summary>
        private static string GetBuffDisplayName(BuffDefinition anyBuffDefinition)
        {
            string buffName = TextSanitizer.ForLog(BuffDescription.GetDescription(anyBuffDefinition, true));
            if (string.IsNullOrWhiteSpace(buffName))
            {
                return string.Empty;
            }

            string localizedBuffName = TryGetLocalizedYokaibitInstanceName(buffName);
            if (!string.IsNullOrWhiteSpace(localizedBuffName))
            {
                return localizedBuffName;
            }

            if (LooksLikeLeakedDescriptionKey(buffName, LocoKeys.BuffDescriptionPrefix) || LooksLikeLeakedDescriptionKey(buffName, LocoKeys.SpottedTokenPrefix))
            {
                return string.Empty;
            }

            return buffName;
        }

        /// <summary>
        /// Returns the sanitized localized string for a key, or empty when the key is blank, no
        /// Localization singleton exists, the lookup is blank, or the lookup equals the key itself.
        /// A lookup that echoes the key therefore counts as a miss.
        /// </summary>
        private static string TryGetLocalizedYokaibitInstanceName(string anyDefinitionKey)
        {
            if (string.IsNullOrWhiteSpace(anyDefinitionKey) || !Singleton<Localization>.TryGetInstance(out Localization localization))
            {
                return string.Empty;
            }

            string localizedName = localization.TryGetString(anyDefinitionKey, false);
            localizedName = TextSanitizer.ForLog(localizedName);
            if (!string.IsNullOrWhiteSpace(localizedName) && string.Compare(localizedName, anyDefinitionKey, StringComparison.Ordinal) != 0)
            {
                return localizedName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Case-insensitive substring test. Blank text never matches, so blank names fall through
        /// to the caller's own emptiness check.
        /// </summary>
        private static bool LooksLikeLeakedDescriptionKey(string anyText, string anyPrefix)
        {
            return !string.IsNullOrWhiteSpace(anyText) && anyText.IndexOf(anyPrefix, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Runs the text through the log sanitizer and substitutes the localized fallback label
        /// when nothing printable remains.
        /// </summary>
        private static string SanitizeDisplayText(string anyText, string anyFallbackKey)
        {
            string sanitizedText = TextSanitizer.ForLog(anyText);
            if (!string.IsNullOrWhiteSpace(sanitizedText))
            {
                return sanitizedText;
            }

            return Loc.Get(anyFallbackKey);
        }

        /// <summary>
        /// Prints near-whole numbers without decimals and other values with the decimal format.
        /// Example: 7.0004 rounds to 7 and differs by 0.0004, below 0.001, so the whole-number
        /// format is used; 7.25 takes the decimal format. Math.Round sends midpoints to even, but a
        /// midpoint differs by 0.5 and takes the decimal path anyway. The invariant culture keeps
        /// keys and speech identical regardless of system locale.
        /// </summary>
        private static string FormatAmount(float anyAmount)
        {
            double roundedAmount = Math.Round(anyAmount);
            if (Math.Abs(anyAmount - roundedAmount) < 0.001f)
            {
                return roundedAmount.ToString(LocoKeys.AccessibilityActorTextWholeNumberFormat, CultureInfo.InvariantCulture);
            }

            return anyAmount.ToString(LocoKeys.AccessibilityActorTextDecimalNumberFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops null or blank sentences, so the joined skill announcement has no empty segments.
        /// </summary>
        private static void AppendMessage(List<string> anyMessages, string anyMessage)
        {
            if (!string.IsNullOrWhiteSpace(anyMessage))
            {
                anyMessages.Add(anyMessage);
            }
        }

        /// <summary>
        /// A skill whose results add no sentences speaks nothing and leaves the last key unchanged.
        /// </summary>
        private static void AnnounceSkillPresentation(string anyKey, List<string> anyMessages)
        {
            if (anyMessages == null || anyMessages.Count == 0)
            {
                return;
            }

            SayCombatFeedback(anyKey, string.Join(LocoKeys.AccessibilityActorTextSegmentSeparator, anyMessages.ToArray()));
        }

        /// <summary>
        /// Single exit point to the screen reader. Blank messages are ignored without touching
        /// s_lastMessage. A key equal to the last spoken key is logged and dropped. Otherwise the
        /// key becomes the new last key, the key and text are logged, and the message is spoken.
        /// </summary>
        private static void SayCombatFeedback(string anyKey, string anyMessage)
        {
            if (string.IsNullOrWhiteSpace(anyMessage))
            {
                return;
            }

            if (s_lastMessage == anyKey)
            {
                ModLog.LogNotice(DebugLogKeys.ActorTextSaySuppressed + anyKey);
                return;
            }

            s_lastMessage = anyKey;
            ModLog.LogNotice(DebugLogKeys.ActorTextSaying + anyKey + LocoKeys.CommonColonSeparator + anyMessage + LocoKeys.AccessibilityTokenParenthesisClose);
            ScreenReaderService.Say(anyMessage);
        }

        /// <summary>
        /// Collects crit, blocked and combo markers in that order. With none, JoinSuffixes returns
        /// empty and AddCombatSuffix leaves the sentence as it is.
        /// </summary>
        private static string BuildDamageSuffix(ActorResult anySkillResult)
        {
            List<string> anySuffixes = new List<string>();
            if (anySkillResult.IsCrit)
            {
                anySuffixes.Add(Loc.Get(LocoKeys.AccessibilityDamageCrit));
            }

            if (anySkillResult.IsBlocked)
            {
                anySuffixes.Add(Loc.Get(LocoKeys.AccessibilityDamageBlocked));
            }

            if (anySkillResult.IsCombo)
            {
                anySuffixes.Add(Loc.Get(LocoKeys.AccessibilitySkillCombo));
            }

            return JoinSuffixes(anySuffixes);
        }

        /// <summary>
        /// Healing only gets a crit marker, and it reuses the damage crit label.
        /// </summary>
        private static string BuildHealSuffix(ActorResult anySkillResult)
        {
            List<string> anySuffixes = new List<string>();
            if (anySkillResult.IsHealthHealCrit)
            {
                anySuffixes.Add(Loc.Get(LocoKeys.AccessibilityDamageCrit));
            }

            return JoinSuffixes(anySuffixes);
        }

        /// <summary>
        /// Joins the markers with the combat separator and wraps them in the suffix format. An
        /// empty list yields an empty string.
        /// </summary>
        private static string JoinSuffixes(List<string> anySuffixes)
        {
            if (anySuffixes.Count == 0)
            {
                return string.Empty;
            }

            return Loc.Get(LocoKeys.AccessibilityActorTextCombatSuffixFormat, string.Join(GetCombatSuffixSeparator(), anySuffixes.ToArray()));
        }

        /// <summary>
        /// Uses the localized list separator unless it equals the AccessibilitySeparator constant,
        /// in which case the implicit list separator constant is used instead.
        /// </summary>
        private static string GetCombatSuffixSeparator()
        {
            string configuredSeparator = Loc.Get(LocoKeys.AccessibilityListSeparator);
            if (configuredSeparator != LocoKeys.AccessibilitySeparator)
            {
                return configuredSeparator;
            }

            return LocoKeys.AccessibilityActorTextImplicitListSeparator;
        }
    }
}

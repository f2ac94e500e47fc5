/*
 * Speaks a status readout for one combat actor: its name followed by a list of visible effects
 * drawn from statuses, tokens, dot types and the buff container. Start and Stop toggle a shared
 * active flag that gates both public announce methods, and both methods also require combat mode.
 * AnnounceSelectedActor reads the actor from the focused UI element. AnnounceAcademicView instead
 * uses the guid stored by SetSelectedActor, which stays until ClearSelection, Stop or a fresh
 * Start. Both return true once something has been spoken, including an unavailable notice, and
 * false when they decline silently.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Dot;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Token;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AltarAccessibility
{
    internal static class ActorSelectionReader
    {
        private static bool isActive;
        /// <summary>
        /// Zero means no selection; TryGetActor also rejects a guid of zero.
        /// </summary>
        private static uint pendingTargetGuid;

        public static void Start()
        {
            // Repeated Start calls are ignored, so the pending selection is not wiped while the
            // reader is already active.
            if (isActive)
            {
                return;
            }

            pendingTargetGuid = 0u;
            isActive = true;
            ModLog.LogNotice(StringTable.Text697());
        }

        public static void Stop()
        {
            pendingTargetGuid = 0u;
            isActive = false;
            ModLog.LogNotice(StringTable.Text698());
        }

        internal static void SetSelectedActor(uint actorGuid)
        {
            pendingTargetGuid = actorGuid;
            ModLog.LogNotice(string.Format(StringTable.Text699(), actorGuid));
        }

        internal static void ClearSelection()
        {
            pendingTargetGuid = 0u;
            ModLog.LogNotice(StringTable.Text700());
        }

        public static bool AnnounceSelectedActor()
        {
            if (!isActive)
            {
                return false;
            }

            if (!CombatModeGuard.IsCombatModeActive())
            {
                return false;
            }

            if (!TryGetFocusedActorGuid(out var focusedActorGuid))
            {
                ModLog.LogLabeled(StringTable.Text701(), StringTable.Text702());
                return false;
            }

            return AnnounceActorDetail(focusedActorGuid, StringTable.Text703(), StringTable.Text701());
        }

        public static bool AnnounceAcademicView()
        {
            // Any failed precondition, including the combat UI not showing its academic view, is
            // logged under one label and returns false without speech.
            if (!isActive || !CombatModeGuard.IsCombatModeActive() || !CombatUiBhv.HasInstance(false) || !CombatUiBhv.Instance.IsAcademicViewActive)
            {
                ModLog.LogLabeled(StringTable.Text704(), StringTable.Text705());
                return false;
            }

            // The academic view is open but nothing was selected, so the user hears the
            // unavailable notice and the call counts as handled.
            if (pendingTargetGuid == 0u)
            {
                ReportUnavailable(StringTable.Text706());
                return true;
            }

            return AnnounceActorDetail(pendingTargetGuid, StringTable.Text707(), StringTable.Text704());
        }

        /// <summary>
        /// Always speaks and returns true. A missing actor or blank name yields the unavailable
        /// notice; otherwise the name is spoken with the effects list, using a different localized
        /// template when that list is empty.
        /// </summary>
        private static bool AnnounceActorDetail(uint actorGuid, string context, string logLabel)
        {
            if (!TryGetActor(actorGuid, out var actor))
            {
                ReportUnavailable(string.Format(StringTable.Text708(), context, actorGuid));
                return true;
            }

            var actorName = TextSanitizer.ForLog(ActorNameFormatter.GetActorName(actor, context, actorGuid));
            if (string.IsNullOrWhiteSpace(actorName))
            {
                ReportUnavailable(string.Format(StringTable.Text709(), context, actorGuid));
                return true;
            }

            var effects = CollectEffects(actor);
            var message = effects.Count == 0
                ? Loc.Get(StringTable.Text711(), actorName)
                : Loc.Get(StringTable.Text710(), actorName, string.Join(StringTable.CachedText84(), effects.ToArray()));
            ModLog.LogLabeled(logLabel, string.Format(StringTable.Text712(), context, actorGuid, effects.Count, message));
            ScreenReaderService.Say(message);
            return true;
        }

        /// <summary>
        /// Starts from the EventSystem's selected object and searches it and its parents, inactive
        /// ones included, for the actor info component and a Selectable. Because inactive objects
        /// are searched too, the Selectable is then checked explicitly for being active, enabled
        /// and interactable. An actor info guid of zero counts as no actor.
        /// </summary>
        private static bool TryGetFocusedActorGuid(out uint actorGuid)
        {
            actorGuid = 0u;
            var selectedObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            if (selectedObject == null)
            {
                return false;
            }

            var actorInfo = selectedObject.GetComponentInParent<ActorInfoUiBhv>(true);
            if (actorInfo == null || actorInfo.ActorGuid == 0u)
            {
                return false;
            }

            var selectable = selectedObject.GetComponentInParent<Selectable>(true);
            if (selectable == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text713(), selectedObject.name, actorInfo.ActorGuid));
                return false;
            }

            if (!selectable.gameObject.activeInHierarchy || !selectable.enabled || !selectable.IsInteractable())
            {
                ModLog.LogNotice(string.Format(StringTable.Text714(), selectedObject.name, actorInfo.ActorGuid, selectable.gameObject.activeInHierarchy, selectable.enabled, selectable.IsInteractable()));
                return false;
            }

            actorGuid = actorInfo.ActorGuid;
            return true;
        }

        /// <summary>
        /// Rejects guid zero and a missing library singleton before the lookup, logging which case
        /// failed.
        /// </summary>
        private static bool TryGetActor(uint actorGuid, out ActorInstance actor)
        {
            actor = null;
            if (actorGuid == 0u || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                ModLog.LogWarning2(string.Format(StringTable.Text715(), actorGuid));
                return false;
            }

            actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text716(), actorGuid));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the entries in a fixed order: death's door status, ordained state, visible token
        /// stacks, visible dot types, then one debuff entry and one buff entry. Every entry goes
        /// through AddEffect, so blank texts are dropped and an identical sanitized text appears
        /// once even when two sources produce it.
        /// </summary>
        private static List<string> CollectEffects(ActorInstance actor)
        {
            var effects = new List<string>();
            var seenEffects = new HashSet<string>(StringComparer.Ordinal);
            if (actor.GetIsStatusActive(ActorStatusType.DEATHS_DOOR))
            {
                AddEffect(effects, seenEffects, GetLocalizedText(StringTable.Text717()));
            }

            if (actor.IsOrdained)
            {
                AddEffect(effects, seenEffects, GetLocalizedText(StringTable.Text718()));
            }

            // Visible token instances are grouped into stacks, so three instances of one token
            // become a single entry whose text carries the count 3. Definitions with null tags or
            // marked hidden are skipped.
            foreach (var tokenStack in TokenIconBhv.ConvertInstancesToStacks(actor.ReadOnlyTokenContainer.GetVisibleInstances()))
            {
                var tokenDefinition = tokenStack.Key.Definition;
                if (tokenDefinition.Tags == null || tokenDefinition.IsHidden)
                {
                    continue;
                }

                AddEffect(effects, seenEffects, TokenDescription.GetUnglyphedNameStringWithCount(tokenDefinition, tokenStack.Value));
            }

            // Several visible instances of the same dot type produce one entry, because only the
            // first instance of each type is named.
            var seenDotTypes = new HashSet<string>(StringComparer.Ordinal);
            foreach (var dot in actor.ReadOnlyDotContainer.GetVisibleInstances())
            {
                var dotType = dot.Definition.m_Type;
                if (!seenDotTypes.Add(dotType))
                {
                    continue;
                }

                AddEffect(effects, seenEffects, DotDescription.GetUnglyphedName(dotType));
            }

            // Buffs are not named individually; the container only decides whether a generic
            // debuff entry and a generic buff entry are added. A tag list matching the first check
            // sets hasBuff even if it also matches the second check, and null or empty tags set
            // neither flag.
            var hasDebuff = false;
            var hasBuff = false;
            foreach (var buff in actor.ReadOnlyBuffContainer.GetInstances())
            {
                var buffDefinition = buff.Definition;
                if (buffDefinition == null)
                {
                    ModLog.LogWarning2(StringTable.Text719());
                    continue;
                }

                if (buffDefinition.Tags == null || buffDefinition.Tags.Count == 0)
                {
                    continue;
                }

                if (ListUtils.Contains(buffDefinition.Tags, StringTable.CachedText108()))
                {
                    hasBuff = true;
                }
                else if (ListUtils.Contains(buffDefinition.Tags, StringTable.Text720()))
                {
                    hasDebuff = true;
                }
            }

            if (hasDebuff)
            {
                AddEffect(effects, seenEffects, GetLocalizedText(StringTable.Text721()));
            }

            if (hasBuff)
            {
                AddEffect(effects, seenEffects, GetLocalizedText(StringTable.Text722()));
            }

            return effects;
        }

        private static string GetLocalizedText(string key)
        {
            return TextSanitizer.ForLog(Singleton<Localization>.Instance.GetString(key, true));
        }

        /// <summary>
        /// Deduplication compares sanitized text ordinally, so texts that differ only in case are
        /// both kept, unlike the name parts in ActorNameFormatter.
        /// </summary>
        private static void AddEffect(List<string> effects, HashSet<string> seenEffects, string effectText)
        {
            var sanitized = TextSanitizer.ForLog(effectText);
            if (string.IsNullOrWhiteSpace(sanitized) || !seenEffects.Add(sanitized))
            {
                return;
            }

            effects.Add(sanitized);
        }

        /// <summary>
        /// The detailed reason goes only to the log, while the user hears a single generic
        /// localized notice.
        /// </summary>
        private static void ReportUnavailable(string detail)
        {
            ModLog.LogWarning2(detail);
            ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
        }
    }
}

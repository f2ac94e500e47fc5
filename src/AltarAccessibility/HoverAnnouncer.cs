/*
 * Speaks combat hover information through the screen reader, for skill hovers and actor hovers
 * raised as game events and for UI objects passed in by a caller. Subscribe registers the two
 * event handlers, and Unsubscribe removes them and clears any pending skill selection. Every
 * spoken line goes through Announce, which drops a repeat of the previous announcement key, so one
 * target hovered again is spoken once. CanAnnounce blocks speech while a non-pause screen is on
 * top of the screen stack. BuildSkillDetails collects the detail lines that SkillSelection keeps
 * for the hovered skill.
 */
using System;
using System.Collections.Generic;
using AccessibilityAnnouncements;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ActorLibrary = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>;
using SkillLibrary = Assets.Code.Library.Library<string, Assets.Code.Skill.ActorDataSkill>;
using GameLocalization = Assets.Code.Locale.Localization;

namespace AltarAccessibility
{
    internal static class HoverAnnouncer
    {
        /// <summary>
        /// Guards against adding the listeners twice or removing listeners that were never added.
        /// </summary>
        private static bool isSubscribed;
        /// <summary>
        /// Key of the last spoken announcement. It is null when nothing should be suppressed, so
        /// the next announcement is always spoken.
        /// </summary>
        private static string lastAnnouncementKey;

        public static void Subscribe()
        {
            if (isSubscribed)
            {
                return;
            }

            EventManager.AddListener<EventSkillSelectionHoverChanged>(OnSkillHoverChanged, false, 0);
            EventManager.AddListener<EventActorSelectionHoverChanged>(OnActorHoverChanged, false, 0);
            isSubscribed = true;
            ModLog.LogNotice(StringTable.Text745());
        }

        public static void Unsubscribe()
        {
            if (!isSubscribed)
            {
                return;
            }

            EventManager.RemoveListener<EventSkillSelectionHoverChanged>(OnSkillHoverChanged);
            EventManager.RemoveListener<EventActorSelectionHoverChanged>(OnActorHoverChanged);
            // Resetting the key makes the first hover after a later Subscribe speak even if it
            // repeats the last target.
            lastAnnouncementKey = null;
            SkillSelection.ClearSelection();
            isSubscribed = false;
            ModLog.LogNotice(StringTable.Text746());
        }

        /// <summary>
        /// Returns true whenever the object lies under an ActorInfoUiBhv, meaning the hover is
        /// treated as handled even when nothing is spoken. It returns false only for null or
        /// non-actor objects.
        /// </summary>
        public static bool AnnounceObjectHover(GameObject hoveredObject)
        {
            if (hoveredObject == null)
            {
                return false;
            }

            ActorInfoUiBhv actorInfo = hoveredObject.GetComponentInParent<ActorInfoUiBhv>(true);
            if (actorInfo == null)
            {
                return false;
            }

            // Without a Selectable there is no interactivity to check, so the fallback text is
            // spoken instead of actor details.
            Selectable selectable = hoveredObject.GetComponentInParent<Selectable>(true);
            if (selectable == null)
            {
                ModLog.LogWarning2(StringTable.Text747() + hoveredObject.name);
                Announce(StringTable.Text748(), Loc.Get(StringTable.Text476()));
                return true;
            }

            // Inactive, disabled or non-interactable actor cards stay silent but still count as
            // handled.
            if (!selectable.gameObject.activeInHierarchy || !selectable.enabled || !selectable.IsInteractable())
            {
                ModLog.LogNotice(string.Format(
                    StringTable.Text749(),
                    hoveredObject.name,
                    selectable.gameObject.activeInHierarchy,
                    selectable.enabled,
                    selectable.IsInteractable()));
                return true;
            }

            if (!CanAnnounce())
            {
                return true;
            }

            // A guid of 0 means the card has no actor bound to it.
            uint actorGuid = actorInfo.ActorGuid;
            if (actorGuid == 0u)
            {
                ModLog.LogWarning2(StringTable.Text750() + hoveredObject.name);
                return true;
            }

            if (!SingletonMonoBehaviour<ActorLibrary>.HasInstance(false))
            {
                ModLog.LogWarning2(string.Format(StringTable.Text751(), actorGuid));
                return true;
            }

            string text = DescribeActor(
                SingletonMonoBehaviour<ActorLibrary>.Instance.GetLibraryElement(actorGuid),
                actorGuid,
                StringTable.Text752());
            // The same key prefix is used in OnActorHoverChanged, so hovering one actor through
            // both paths is spoken only once.
            Announce(StringTable.Text753() + actorGuid.ToString(), text);
            return true;
        }

        private static void OnSkillHoverChanged(EventSkillSelectionHoverChanged hoverEvent)
        {
            if (hoverEvent == null)
            {
                ModLog.LogWarning2(StringTable.Text754());
                return;
            }

            if (hoverEvent.m_sourceType != SourceType.COMBAT)
            {
                ModLog.LogNotice(StringTable.Text755() + hoverEvent.m_sourceType?.GetName());
                return;
            }

            // Unhovering ends only the selection that matches this actor and skill; no speech
            // follows.
            if (!hoverEvent.m_isHovered)
            {
                SkillSelection.EndSelectionFor(hoverEvent.m_actorGuid, hoverEvent.m_skillId);
                return;
            }

            // While the academic view is shown, hovers are ignored and any held selection is
            // dropped.
            if (SingletonMonoBehaviour<CombatUiBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<CombatUiBhv>.Instance.IsAcademicViewActive)
            {
                ModLog.LogNotice(string.Format(StringTable.Text756(), hoverEvent.m_actorGuid, hoverEvent.m_skillId));
                SkillSelection.ClearSelection();
                return;
            }

            if (!CanAnnounce())
            {
                SkillSelection.ClearSelection();
                return;
            }

            // Only the skill name is spoken now. The detail lines are handed to SkillSelection so
            // they can be read later.
            string skillName = SkillDescription.GetNameText(hoverEvent.m_skillId);
            string[] details = BuildSkillDetails(hoverEvent.m_skillId, hoverEvent.m_actorGuid);
            SkillSelection.BeginSelection(hoverEvent.m_actorGuid, hoverEvent.m_skillId, skillName, details);
            string spoken = SpeechFormatter.FormatWithDetails(skillName, Array.Empty<string>());
            // The key joins actor guid and skill id, so the same skill on a different actor is
            // spoken again.
            Announce(
                StringTable.Text757() + hoverEvent.m_actorGuid.ToString() + StringTable.Text676() + hoverEvent.m_skillId,
                spoken);
        }

        private static void OnActorHoverChanged(EventActorSelectionHoverChanged hoverEvent)
        {
            if (hoverEvent == null)
            {
                ModLog.LogWarning2(StringTable.Text758());
                return;
            }

            // Unhover events are ignored here; the last key is left in place.
            if (!hoverEvent.m_IsHovered)
            {
                return;
            }

            if (!CanAnnounce())
            {
                return;
            }

            if (hoverEvent.m_ActorBhv == null)
            {
                ModLog.LogWarning2(StringTable.Text759());
                return;
            }

            ActorInstance actor = hoverEvent.m_ActorBhv.ActorInstance;
            uint actorGuid = hoverEvent.m_ActorBhv.GetActorGuid();
            uint selectedGuid;
            // When keyboard or controller focus rests on a different actor's card, the pointer
            // hover is skipped so speech stays on the focused actor.
            if (TryGetSelectedActorGuid(out selectedGuid) && selectedGuid != actorGuid)
            {
                ModLog.LogNotice(string.Format(StringTable.Text760(), actorGuid, selectedGuid));
                return;
            }

            string text = DescribeActor(actor, actorGuid, StringTable.Text761());
            Announce(StringTable.Text753() + actorGuid.ToString(), text);
        }

        /// <summary>
        /// Gives a hint containing only the name when the actor is missing, and the fallback text
        /// when ranks cannot be formatted. Otherwise it gives name, ranks, HP and stress.
        /// </summary>
        private static string DescribeActor(ActorInstance actor, uint actorGuid, string context)
        {
            string name = ActorNameFormatter.GetActorName(actor, context, actorGuid);
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text762(), context, actorGuid));
                return SpeechFormatter.FormatHint(name);
            }

            string ranks;
            if (!RankFormatter.TryFormatRanks(actor, actorGuid, context, out ranks))
            {
                return Loc.Get(StringTable.Text476());
            }

            // Values are rounded to whole numbers; for example, a displayed HP of 12.6 of 20.0
            // becomes 13 of 20. Whether stress is included depends on the actor's stress flag.
            return SpeechFormatter.FormatCounted(
                name,
                ranks,
                Mathf.RoundToInt(actor.DisplayedHp),
                Mathf.RoundToInt(actor.DisplayedHpMax),
                actor.GetIsStressEnabled(),
                Mathf.RoundToInt(actor.Stress),
                Mathf.RoundToInt(actor.StressMax));
        }

        /// <summary>
        /// Reads the event system's current selection and reports the guid of the actor card it
        /// sits under. It returns false when nothing is selected or the card has no actor.
        /// </summary>
        private static bool TryGetSelectedActorGuid(out uint actorGuid)
        {
            actorGuid = 0u;
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            if (selected == null)
            {
                return false;
            }

            ActorInfoUiBhv actorInfo = selected.GetComponentInParent<ActorInfoUiBhv>(true);
            if (actorInfo == null || actorInfo.ActorGuid == 0u)
            {
                return false;
            }

            actorGuid = actorInfo.ActorGuid;
            return true;
        }

        /// <summary>
        /// Lines come in a fixed order: validity, description, tag hint, top bar lines, then one
        /// line per result. An empty id gives an empty array. A missing library or skill still
        /// returns the validity line followed by the fallback text.
        /// </summary>
        internal static string[] BuildSkillDetails(string skillId, uint actorGuid)
        {
            if (string.IsNullOrEmpty(skillId))
            {
                return new string[0];
            }

            List<string> lines = new List<string>();
            AddValidity(lines, skillId, actorGuid);
            // Validity is added before this check, so it is present even when the skill data is
            // unavailable.
            if (!SingletonMonoBehaviour<SkillLibrary>.HasInstance(false))
            {
                ModLog.LogWarning2(StringTable.Text763());
                AddUnavailable(lines);
                return lines.ToArray();
            }

            ActorDataSkill skill = SingletonMonoBehaviour<SkillLibrary>.Instance.GetLibraryElement(skillId);
            if (skill == null)
            {
                ModLog.LogWarning2(StringTable.Text764() + skillId);
                AddUnavailable(lines);
                return lines.ToArray();
            }

            AddDescription(lines, skill);
            AddTagHint(lines, skill);
            AddMultilineText(lines, SkillDescription.GetTopBarString(skill, null));
            List<string> results = SkillDescription.GetResultStringsByTargetType(skill, false, actorGuid);
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    AddLine(lines, results[i]);
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Carriage returns become newlines before splitting. A CRLF pair therefore yields an empty
        /// part, which AddLine discards.
        /// </summary>
        private static void AddMultilineText(List<string> lines, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            string[] parts = text.Replace(StringTable.Text765(), StringTable.CachedText84()).Replace('\r', '\n').Split(new char[] { '\n' });
            for (int i = 0; i < parts.Length; i++)
            {
                AddLine(lines, parts[i]);
            }
        }

        /// <summary>
        /// Adds exactly one line: the valid text, the localized reason for invalidity, or the
        /// fallback text when the query or its localization fails.
        /// </summary>
        private static void AddValidity(List<string> lines, string skillId, uint actorGuid)
        {
            QueryIsValidSkill query = QueryIsValidSkill.Trigger(actorGuid, skillId);
            if (query == null || query.m_ValidityType == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text766(), actorGuid, skillId));
                AddUnavailable(lines);
                return;
            }

            if (query.IsValid)
            {
                AddLine(lines, Loc.Get(StringTable.Text767()));
                return;
            }

            string reason;
            // The reason key is built from a fixed prefix plus the validity type's name.
            if (!TryLocalize(StringTable.Text768() + query.m_ValidityType?.ToString(), out reason))
            {
                AddUnavailable(lines);
                return;
            }

            AddLine(lines, reason);
        }

        private static void AddDescription(List<string> lines, ActorDataSkill skill)
        {
            string[] descriptionLines;
            if (!SkillTooltipBuilder.GetSkillDescriptionLines(skill, out descriptionLines))
            {
                AddUnavailable(lines);
                return;
            }

            for (int i = 0; i < descriptionLines.Length; i++)
            {
                AddLine(lines, descriptionLines[i]);
            }
        }

        /// <summary>
        /// At most one hint is added. The first tag is checked first, so a skill carrying both tags
        /// gets only its hint.
        /// </summary>
        private static void AddTagHint(List<string> lines, ActorDataSkill skill)
        {
            string key = null;
            if (HasTag(skill, StringTable.Text769()))
            {
                key = StringTable.Text770();
            }
            else if (HasTag(skill, StringTable.Text771()))
            {
                key = StringTable.Text772();
            }

            if (key == null)
            {
                return;
            }

            string hint;
            if (!TryLocalize(key, out hint))
            {
                AddUnavailable(lines);
                return;
            }

            AddLine(lines, hint);
        }

        /// <summary>
        /// Compares tags with exact, case-sensitive string equality.
        /// </summary>
        private static bool HasTag(ActorDataSkill skill, string tag)
        {
            if (skill == null || skill.m_Tags == null)
            {
                return false;
            }

            for (int i = 0; i < skill.m_Tags.Count; i++)
            {
                if (skill.m_Tags[i] == tag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only with usable text. Missing localization, blank text, or text equal to
        /// the key (treated as an untranslated key) all return false with an empty string.
        /// </summary>
        private static bool TryLocalize(string key, out string text)
        {
            text = string.Empty;
            GameLocalization localization;
            if (!Singleton<GameLocalization>.TryGetInstance(out localization))
            {
                ModLog.LogWarning2(StringTable.Text773() + key);
                return false;
            }

            text = localization.TryGetString(key, false);
            if (string.IsNullOrWhiteSpace(text) || text == key)
            {
                ModLog.LogWarning2(StringTable.Text774() + key);
                text = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The fallback text is added at most once, so several failed steps leave a single fallback
        /// line.
        /// </summary>
        private static void AddUnavailable(List<string> lines)
        {
            string unavailable = Loc.Get(StringTable.Text476());
            if (!lines.Contains(unavailable))
            {
                lines.Add(unavailable);
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only lines are dropped.
        /// </summary>
        private static void AddLine(List<string> lines, string line)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                lines.Add(line);
            }
        }

        /// <summary>
        /// Speech is allowed when there is no screen stack or no top screen, or when the top screen
        /// contains a pause menu controller. Any other top screen blocks speech.
        /// </summary>
        private static bool CanAnnounce()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return true;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
            {
                return true;
            }

            if (IsPauseMenu(topScreen.m_screenObj))
            {
                ModLog.LogNotice(StringTable.Text775() + topScreen.m_screenObj.name);
                return true;
            }

            // Clearing the key while blocked means that once the screen closes, the same target is
            // spoken again.
            lastAnnouncementKey = null;
            ModLog.LogNotice(StringTable.Text776() + topScreen.m_screenObj.name);
            return false;
        }

        private static bool IsPauseMenu(GameObject screen)
        {
            return screen != null && screen.GetComponentInChildren<PauseMenuUiControllerBhv>(true) != null;
        }

        /// <summary>
        /// Blank text resets the key instead of speaking. A key equal to the last one is suppressed
        /// even when its text has changed, for example after an HP change.
        /// </summary>
        private static void Announce(string key, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                lastAnnouncementKey = null;
                return;
            }

            if (lastAnnouncementKey == key)
            {
                ModLog.LogNotice(StringTable.Text777() + key);
                return;
            }

            lastAnnouncementKey = key;
            ModLog.LogNotice(StringTable.Text778() + key + StringTable.CachedText251() + text + StringTable.CachedText252());
            ScreenReaderService.Say(text);
        }
    }
}

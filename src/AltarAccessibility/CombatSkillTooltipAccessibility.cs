/*
 * Keeps a speakable snapshot of the tooltip for the selected combat skill and lets the user step
 * through it line by line. SkillSelection stores the actor and skill the snapshot belongs to, with
 * actor 0 meaning nothing is selected. ItemNavigator holds the sanitized lines and a clamped
 * cursor. NavigateOptions speaks only while UI focus still sits on the matching, selected skill
 * button, so a snapshot is never read out for a different skill.
 */
using Assets.Code.UI;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AltarAccessibility
{
    internal static class SkillSelection
    {
        private static uint _actorGuid;
        private static string _skillId;
        private static readonly ItemNavigator Snapshots = new ItemNavigator();

        internal static void BeginSelection(uint actorGuid, string skillId, string heading, IEnumerable<string> lines)
        {
            // A zero actor or a blank skill id counts as invalid; the previous snapshot is cleared
            // rather than kept.
            if (actorGuid == 0 || string.IsNullOrWhiteSpace(skillId))
            {
                ModLog.LogWarning2(string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SHOW_INVALID, actorGuid, skillId ?? Loc.Log.NULL_VALUE));
                ClearSelection();
                ScreenReaderService.Say(Loc.Get(Loc.Keys.SPEECH_UNAVAILABLE));
                return;
            }

            var items = new List<string>();
            // The heading becomes the first item. With no detail parts, FormatWithDetails yields
            // just the sanitized heading or its fallback text.
            items.Add(SpeechFormatter.FormatWithDetails(heading, Array.Empty<string>()));
            var lineItems = items;
            if (lines != null)
            {
                lineItems.AddRange(lines);
            }

            Snapshots.SetItems(lineItems);
            // CurrentItem is empty when every item sanitized to blank; that case also clears the
            // selection.
            if (string.IsNullOrWhiteSpace(Snapshots.CurrentItem))
            {
                ModLog.LogWarning2(string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SHOW_EMPTY, actorGuid, skillId));
                ClearSelection();
                ScreenReaderService.Say(Loc.Get(Loc.Keys.SPEECH_UNAVAILABLE));
                return;
            }

            _actorGuid = actorGuid;
            _skillId = skillId;
            ModLog.LogNotice(string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SHOWN, actorGuid, skillId, Snapshots.CurrentItem));
        }

        internal static void EndSelectionFor(uint actorGuid, string skillId)
        {
            // Only the owning selection is cleared, so a hide event for another skill leaves the
            // current snapshot intact.
            if (_actorGuid != actorGuid || !string.Equals(_skillId, skillId, StringComparison.Ordinal))
            {
                return;
            }

            ClearSelection();
        }

        internal static void ClearSelection()
        {
            Snapshots.Clear();
            _actorGuid = 0;
            _skillId = null;
            ModLog.LogNotice(Loc.Log.COMBAT_SKILL_TOOLTIP_HIDDEN);
        }

        internal static bool NavigateOptions(CreditsSpeechSelectionMove direction)
        {
            if (!CombatModeGuard.IsCombatModeActive() || _actorGuid == 0 || string.IsNullOrWhiteSpace(_skillId))
            {
                return false;
            }

            // Focus may rest on a child of the skill button, hence the parent lookup that also
            // includes inactive components.
            var current = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            var skillButton = current == null
                ? null
                : current.GetComponentInParent<SkillButtonBhv>(true);
            if (skillButton == null ||
                !skillButton.Selected ||
                skillButton.ActorGuid != _actorGuid ||
                !string.Equals(skillButton.SkillId, _skillId, StringComparison.Ordinal))
            {
                ModLog.LogNotice(string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SPEECH_STALE, direction, _actorGuid, _skillId));
                return false;
            }

            var text = Snapshots.Move(direction);
            if (string.IsNullOrWhiteSpace(text))
            {
                ModLog.LogWarning2(string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SPEECH_EMPTY, direction, _actorGuid, _skillId));
                ScreenReaderService.Say(Loc.Get(Loc.Keys.SPEECH_UNAVAILABLE));
                // Returns true even for empty text, so the input still counts as handled.
                return true;
            }

            ModLog.LogLabeled(direction.ToString(), string.Format(Loc.Log.COMBAT_SKILL_TOOLTIP_SPEECH, _actorGuid, _skillId, text));
            ScreenReaderService.Say(text);
            return true;
        }
    }

    /// <summary>
    /// List of non-blank sanitized strings with a cursor that stays within 0 to Count-1 whenever
    /// the list is not empty.
    /// </summary>
    internal sealed class ItemNavigator
    {
        private readonly List<string> _items = new List<string>();
        private int _index;

        internal string CurrentItem
        {
            get { return _items.Count == 0 ? string.Empty : _items[_index]; }
        }

        internal void SetItems(IEnumerable<string> items)
        {
            _items.Clear();
            _index = 0;

            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                var sanitized = Dd2Accessibility.Text.TextSanitizer.ForLog(item);
                if (!string.IsNullOrWhiteSpace(sanitized))
                {
                    _items.Add(sanitized);
                }
            }
        }

        /// <summary>
        /// Moves clamp at the ends instead of wrapping: with three items at index 2, Next stays at
        /// 2 and returns the last item again. Any direction other than Previous or Next returns the
        /// current item unchanged.
        /// </summary>
        internal string Move(CreditsSpeechSelectionMove direction)
        {
            if (_items.Count == 0)
            {
                return string.Empty;
            }

            if (direction == CreditsSpeechSelectionMove.Previous)
            {
                if (_index > 0)
                {
                    _index--;
                }
            }
            else if (direction == CreditsSpeechSelectionMove.Next)
            {
                if (_index < _items.Count - 1)
                {
                    _index++;
                }
            }

            return _items[_index];
        }

        internal void Clear()
        {
            _items.Clear();
            _index = 0;
        }
    }
}

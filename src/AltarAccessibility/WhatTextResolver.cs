using System.Collections.Generic;
using Assets.Code.Skill;
using Assets.Code.UI;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Spoken text of character sheet elements: a skill button by its skill name, any other
    /// element by the visible text under it.
    /// </summary>
    internal static class WhatTextResolver
    {
        /// <summary>
        /// The visible text under the element; a skill selection puts the skill name first.
        /// </summary>
        internal static string GetText(GameObject selectedObject, SelectableRole role)
        {
            if (selectedObject == null)
            {
                return string.Empty;
            }

            string text = TextExtractor.GetText(selectedObject.transform);
            CharacterSheetSkillButtonBhv button = role == SelectableRole.Skill
                ? selectedObject.GetComponentInParent<CharacterSheetSkillButtonBhv>(true)
                : null;
            return button == null ? text : CharacterSheetTargetSpeech.Build(GetText(button), text);
        }

        /// <summary>The skill name of the button; empty without a button or skill.</summary>
        internal static string GetText(CharacterSheetSkillButtonBhv button)
        {
            if (button == null || string.IsNullOrWhiteSpace(button.SkillId))
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(SkillDescription.GetNameText(button.SkillId));
        }

        internal static string GetText(CharacterSheetActorTitleUiBhv title)
        {
            return title == null ? string.Empty : TextExtractor.GetText(title.transform);
        }

        /// <summary>The skill name followed by the skill details the hover reader gives.</summary>
        internal static string GetSkillTooltipText(CharacterSheetSkillButtonBhv button)
        {
            if (button == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string> { GetText(button) };
            parts.AddRange(HoverAnnouncer.BuildSkillDetails(button.SkillId, button.ActorGuid));
            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }
    }
}

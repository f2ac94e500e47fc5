using AltarAccessibility;
using Assets.Code.UI;
using UnityEngine;

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Text of a wrapped slot: the visible text under it, or for a character sheet skill button
    /// the skill name with its details.
    /// </summary>
    internal static class ItemSlotContentTextResolver
    {
        public static string GetText(GameObject slot)
        {
            return TextExtractor.GetText(slot == null ? null : slot.transform);
        }

        public static string GetCharacterSheetSkillText(CharacterSheetSkillButtonBhv button)
        {
            return WhatTextResolver.GetSkillTooltipText(button);
        }
    }
}

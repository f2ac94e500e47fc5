/*
 * Turns item text into speech: text without placeholders is returned sanitized, otherwise the
 * placeholders are filled from the item skill's description lines. Each failure logs its reason
 * through Fallback, which fills the placeholders with a localized string, or returns that string
 * alone when filling fails too.
 */
using AccessibilityAnnouncements;
using App.Text;
using Assets.Code.UI.Inn;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Services;
using HarmonyLib;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class ItemSkillSpeech
    {
        internal static string GetItemSpeech(Assets.Code.Item.ItemDefinition item, string text)
        {
            string value = Dd2Accessibility.Text.TextSanitizer.ForLog(text);

            if (!Dd2Accessibility.Text.TextSanitizer.HasPlaceholder(value))
                return value;

            if (item == null)
                return Fallback(value, StringTable.wH());

            Assets.Code.Skill.ActorDataSkill skill = item.GetActorDataSkill();

            if (skill == null)
                return Fallback(value, StringTable.Xr());

            string[] lines;

            // Falls back when building the lines returns false or yields no lines, since there is
            // nothing to fill with.
            if (!SkillTooltipBuilder.BuildSkillDescriptionLines(skill, false, out lines) || lines.Length == 0)
                return Fallback(value, StringTable.XS());

            string desc;

            if (!Dd2Accessibility.Text.TextSanitizer.TryFillPlaceholders(value, lines, out desc))
                return Fallback(value, StringTable.Xs());

            return desc;
        }

        /// <summary>
        /// The localized value replaces the placeholders in the sanitized description.
        /// </summary>
        private static string Fallback(string description, string reason)
        {
            ModLog.LogWarning2(StringTable.XT() + reason);
            string value = Dd2Accessibility.Localization.Loc.Get(StringTable.Text476());

            if (Dd2Accessibility.Text.TextSanitizer.TryFillPlaceholders(description, new[] { value }, out string desc))
                return desc;

            ModLog.LogWarning2(StringTable.Xt());
            return value;
        }
    }
}

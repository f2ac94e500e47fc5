/*
 * Turns a skill's rank data into spoken description lines: one line for the focused ranks, then
 * one line for either the location ranks or the elemental ranks. Rank flags come from
 * SkillDescription.TryGetRankInfo for four ranks. TryFormatRanks turns them into 1-based numbers
 * joined by a localized separator, and TryAppendRanks wraps that text in a localized format. Any
 * missing data or localization string fails the whole build with a warning. On failure textLines
 * stays an empty array.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;

namespace AccessibilityAnnouncements
{
    internal static class SkillTooltipBuilder
    {
        private const int RankCount = 4;
        private const string CommaSeperatorKey = "comma_seperator";
        private const string EffectTooltipPositionKey = "effect_tooltip_position";
        private const string EffectTooltipTargetKey = "effect_tooltip_target";

        /// <summary>
        /// Convenience form that always allows the location line.
        /// </summary>
        internal static bool GetSkillDescriptionLines(ActorDataSkill skill, out string[] textLines)
        {
            return BuildSkillDescriptionLines(skill, true, out textLines);
        }

        internal static bool BuildSkillDescriptionLines(ActorDataSkill skill, bool includeLocation, out string[] textLines)
        {
            textLines = Array.Empty<string>();

            if (skill == null)
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerNoSkill);
                return false;
            }

            // Move and pass skills succeed with no lines, since they have no rank affixes to
            // describe.
            if (skill.IsMoveSkill || skill.IsPassSkill)
            {
                return true;
            }

            if (!SkillDescription.TryGetRankInfo(skill, RankCount, out _, out var focused, out var elemental, out var locationRanks))
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerRankInfoMissingPrefix + skill.Id);
                return false;
            }

            var lines = new List<string>();

            // The format for the focused line is looked up under the key returned by
            // StringTable.Text733(). An all-false focused array adds no line and does not fail.
            if (!TryAppendRanks(lines, focused, StringTable.Text733(), skill.Id))
            {
                return false;
            }

            // This null check must stay before HasAnyEnabledRank, which indexes the array without
            // a null guard.
            if (locationRanks == null)
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerLocaleMissingPrefix + skill.Id);
                return false;
            }

            // When any location rank is enabled, the location ranks are spoken under the location
            // wording instead of the elemental ranks. With no location ranks, a blank elemental
            // list is simply skipped.
            if (includeLocation && HasAnyEnabledRank(locationRanks))
            {
                if (!TryFormatRanks(locationRanks, skill.Id, out var locationText) || string.IsNullOrWhiteSpace(locationText))
                {
                    ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerLocaleResolveFailedPrefix + skill.Id);
                    return false;
                }

                // This line is formatted through Loc.Get, not through TryGetLocalizedString, so it
                // does not get that method's missing-key checks.
                lines.Add(Loc.Get(LocalizationKeys.SkillAffixAnnouncerLocationRelationFormat, locationText));
            }
            else if (!TryAppendRanks(lines, elemental, LocalizationKeys.SkillAffixAnnouncerElemental, skill.Id))
            {
                return false;
            }

            textLines = lines.ToArray();
            return true;
        }

        /// <summary>
        /// Success with empty rank text adds nothing. A failed separator or format lookup returns
        /// false, and the caller then abandons the whole description.
        /// </summary>
        private static bool TryAppendRanks(List<string> lines, bool[] ranks, string relationKey, string skillId)
        {
            if (!TryFormatRanks(ranks, skillId, out var ranksText))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(ranksText))
            {
                return true;
            }

            if (!TryGetLocalizedString(relationKey, out var format))
            {
                return false;
            }

            lines.Add(string.Format(format, ranksText));
            return true;
        }

        /// <summary>
        /// Converts flags to 1-based rank numbers. For example, {true, false, true, true} gives
        /// "1", "3" and "4", joined by the separator found under the key returned by
        /// StringTable.Text734(). When no flag is set, it returns true with empty text before any
        /// separator lookup.
        /// </summary>
        private static bool TryFormatRanks(bool[] ranks, string skillId, out string text)
        {
            text = string.Empty;

            if (ranks == null)
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerRanksMissingPrefix + skillId);
                return false;
            }

            var enabled = new List<string>();
            for (var i = 0; i < ranks.Length; i++)
            {
                if (ranks[i])
                {
                    enabled.Add((i + 1).ToString());
                }
            }

            if (enabled.Count == 0)
            {
                return true;
            }

            if (!TryGetLocalizedString(StringTable.Text734(), out var separator))
            {
                return false;
            }

            text = string.Join(separator, enabled);
            return true;
        }

        private static bool HasAnyEnabledRank(bool[] ranks)
        {
            for (var i = 0; i < ranks.Length; i++)
            {
                if (ranks[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fails when the Localization singleton is not ready, or when the lookup returns blank
        /// text or echoes the key back, which is treated as a missing entry. On failure the output
        /// is reset to empty.
        /// </summary>
        private static bool TryGetLocalizedString(string key, out string text)
        {
            text = string.Empty;
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out var localization))
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerLocalizationNotReadyPrefix + key);
                return false;
            }

            text = localization.TryGetString(key, false);
            if (string.IsNullOrWhiteSpace(text) || text == key)
            {
                ModLog.LogWarning2(LocalizationKeys.SkillAffixAnnouncerLocaleKeyMissingPrefix + key);
                text = string.Empty;
                return false;
            }

            return true;
        }
    }
}

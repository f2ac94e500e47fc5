/*
 * Turns a CharacterSheet into one screen-reader string. BuildSheetSpeech walks the record in a
 * fixed order: leading localized text, modifier name, modifier details, upgrades, biome goal with
 * its state, biome reward, a hero-goals heading with one entry per hero, then the close key. Each
 * piece passes through AppendPart, which sanitizes it with TextSanitizer.ForLog and drops blank
 * results. Format builds each hero's entry the same way. CharacterSheetTargetSpeech.Build joins
 * the surviving pieces, both for each hero and for the whole sheet.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;

namespace Accessibility
{
    internal static class CharacterSheetSpeech
    {
        internal static string BuildSheetSpeech(CharacterSheet record)
        {
            // A null record or one without body content yields an empty string. The leading text
            // below is therefore never spoken on its own.
            if (record == null || !record.HasBodyContent)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            AppendPart(parts, Loc.Get(StringTable.Text1424()));

            if (!string.IsNullOrWhiteSpace(record.ModifierName))
            {
                AppendPart(parts, Loc.Get(StringTable.Text1425(), record.ModifierName));
            }

            // Modifier details are added as they are, without a localized template. AppendPart's
            // blank check covers null or empty details.
            AppendPart(parts, record.ModifierDetails);

            if (!string.IsNullOrWhiteSpace(record.Upgrades))
            {
                AppendPart(parts, Loc.Get(StringTable.Text1426(), record.Upgrades));
            }

            if (!string.IsNullOrWhiteSpace(record.BiomeGoal))
            {
                AppendPart(parts, Loc.Get(StringTable.Text1427(), record.BiomeGoal));
                // The goal state is only spoken after a biome goal. A state without a goal is
                // dropped.
                AppendState(parts, record.BiomeGoalState);
            }

            // The reward is spoken whether or not a biome goal was present.
            AppendReward(parts, record.BiomeReward);

            if (record.HeroGoals.Count > 0)
            {
                AppendPart(parts, Loc.Get(StringTable.Text1428()));
                foreach (HeroGoal hero in record.HeroGoals)
                {
                    // Format returns an empty string for incomplete heroes, and AppendPart
                    // discards it. If every hero is incomplete, the heading is spoken with no
                    // entries after it.
                    AppendPart(parts, Format(hero));
                }
            }

            if (!string.IsNullOrWhiteSpace(record.CloseKey))
            {
                AppendPart(parts, Loc.Get(StringTable.Text1429(), record.CloseKey));
            }

            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }

        private static string Format(HeroGoal hero)
        {
            // A hero is spoken only when both name and goal have text. State and reward alone
            // produce nothing.
            if (hero == null ||
                string.IsNullOrWhiteSpace(hero.ActorName) ||
                string.IsNullOrWhiteSpace(hero.Goal))
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            // This first piece is added directly, unlike the later ones. The joined result is
            // sanitized later, when BuildSheetSpeech passes it to AppendPart.
            parts.Add(Loc.Get(StringTable.Text1430(), hero.ActorName, hero.Goal));
            AppendState(parts, hero.State);
            AppendReward(parts, hero.Reward);
            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }

        private static void AppendState(List<string> parts, string state)
        {
            if (!string.IsNullOrWhiteSpace(state))
            {
                AppendPart(parts, Loc.Get(StringTable.Text1431(), state));
            }
        }

        private static void AppendReward(List<string> parts, string reward)
        {
            // The reward is sanitized first, so the blank check and the prefix check see the same
            // text that will be spoken.
            string cleanReward = TextSanitizer.ForLog(reward);
            if (string.IsNullOrWhiteSpace(cleanReward))
            {
                return;
            }

            // If the cleaned reward already begins with the sanitized Text1432 text, compared
            // case-insensitively, it is spoken unchanged. Otherwise it is wrapped in the Text1433
            // template, so that leading text does not appear twice.
            string rewardPrefix = TextSanitizer.ForLog(Loc.Get(StringTable.Text1432()));
            AppendPart(parts, cleanReward.StartsWith(
                               rewardPrefix,
                               StringComparison.OrdinalIgnoreCase)
                ? cleanReward
                : Loc.Get(StringTable.Text1433(), cleanReward));
        }

        private static void AppendPart(List<string> parts, string part)
        {
            // Sanitizing happens before the blank check, so a part that sanitizes down to
            // whitespace is also dropped.
            string cleanPart = TextSanitizer.ForLog(part);
            if (!string.IsNullOrWhiteSpace(cleanPart))
            {
                parts.Add(cleanPart);
            }
        }
    }
}

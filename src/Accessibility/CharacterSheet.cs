/*
 * Holds the text pieces of one character sheet that CharacterSheetSpeech turns into a single
 * spoken string: modifier name and details, upgrades, a biome goal with its state and reward,
 * per-hero goals and a close-key label. Every value is set once in the constructor and exposed
 * through get-only properties. HasBodyContent decides whether anything is worth speaking at all.
 */
namespace Accessibility
{
    internal sealed class CharacterSheet
    {
        internal CharacterSheet(
            string modifierName,
            string modifierDetails,
            string upgrades,
            string biomeGoal,
            string biomeGoalState,
            string biomeReward,
            System.Collections.Generic.IEnumerable<HeroGoal> heroGoals,
            string closeKey)
        {
            ModifierName = modifierName;
            ModifierDetails = modifierDetails;
            Upgrades = upgrades;
            BiomeGoal = biomeGoal;
            BiomeGoalState = biomeGoalState;
            BiomeReward = biomeReward;
            // The hero goals are copied into a new list, so later changes to the caller's sequence
            // do not reach this record. A null sequence becomes an empty list, so HeroGoals is
            // never null and reading HeroGoals.Count needs no null check.
            HeroGoals = heroGoals == null
                ? new System.Collections.Generic.List<HeroGoal>()
                : new System.Collections.Generic.List<HeroGoal>(heroGoals);
            CloseKey = closeKey;
        }

        internal string ModifierName { get; }

        internal string ModifierDetails { get; }

        internal string Upgrades { get; }

        internal string BiomeGoal { get; }

        internal string BiomeGoalState { get; }

        internal string BiomeReward { get; }

        internal System.Collections.Generic.IReadOnlyList<HeroGoal> HeroGoals { get; }

        internal string CloseKey { get; }

        /// <summary>
        /// True when the modifier name, modifier details, upgrades, biome goal or biome reward has
        /// non-whitespace text, or when at least one hero goal exists. BiomeGoalState and CloseKey
        /// are not checked. A record holding only a goal state or a close key therefore counts as
        /// empty, and BuildSheetSpeech returns an empty string for it.
        /// </summary>
        internal bool HasBodyContent
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ModifierName) ||
                       !string.IsNullOrWhiteSpace(ModifierDetails) ||
                       !string.IsNullOrWhiteSpace(Upgrades) ||
                       !string.IsNullOrWhiteSpace(BiomeGoal) ||
                       !string.IsNullOrWhiteSpace(BiomeReward) ||
                       HeroGoals.Count > 0;
            }
        }
    }
}

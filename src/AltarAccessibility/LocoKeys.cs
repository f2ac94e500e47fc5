namespace AltarAccessibility
{
    /// <summary>
    /// Fixed texts of the combat event announcer: localization keys (value equal to the name),
    /// repeat-check key prefixes, separators and number formats, and the game's localization key
    /// prefixes and resist id.
    /// </summary>
    internal static class LocoKeys
    {
        // -- Spoken (localization keys) -----------------------------------------------------
        public const string AccessibilityActorPlayer = "AccessibilityActorPlayer";
        public const string AccessibilityActorTarget = "AccessibilityActorTarget";
        public const string AccessibilityTokenSkill = "AccessibilityTokenSkill";
        /// <summary>Arguments: performer, skill.</summary>
        public const string AccessibilitySkillMiss = "AccessibilitySkillMiss";
        /// <summary>Argument: target.</summary>
        public const string AccessibilitySkillDodge = "AccessibilitySkillDodge";
        /// <summary>Arguments: target, amount.</summary>
        public const string AccessibilitySkillDamage = "AccessibilitySkillDamage";
        /// <summary>Arguments: target, amount.</summary>
        public const string AccessibilitySkillHeal = "AccessibilitySkillHeal";
        /// <summary>Argument: target.</summary>
        public const string AccessibilitySkillDeathsDoor = "AccessibilitySkillDeathsDoor";
        /// <summary>Argument: target.</summary>
        public const string AccessibilitySkillKill = "AccessibilitySkillKill";
        public const string AccessibilitySkillCombo = "AccessibilitySkillCombo";
        public const string AccessibilityDamageCrit = "AccessibilityDamageCrit";
        public const string AccessibilityDamageBlocked = "AccessibilityDamageBlocked";
        /// <summary>Argument: the joined suffixes.</summary>
        public const string AccessibilityActorTextCombatSuffixFormat = "AccessibilityActorTextCombatSuffixFormat";
        public const string AccessibilityListSeparator = "AccessibilityListSeparator";
        /// <summary>Arguments of the pop text keys: actor, then the token, buff or other name.</summary>
        public const string AccessibilityPopTextTokenAdded = "AccessibilityPopTextTokenAdded";
        public const string AccessibilityPopTextTokenConsumed = "AccessibilityPopTextTokenConsumed";
        public const string AccessibilityPopTextTokenRemoved = "AccessibilityPopTextTokenRemoved";
        /// <summary>Arguments: actor, negated token, cause token.</summary>
        public const string AccessibilityPopTextTokenNegated = "AccessibilityPopTextTokenNegated";
        /// <summary>Arguments: actor, removed token, added token.</summary>
        public const string AccessibilityPopTextTokenReplaced = "AccessibilityPopTextTokenReplaced";
        public const string AccessibilityPopTextBuffAdded = "AccessibilityPopTextBuffAdded";
        public const string AccessibilityPopTextBuffRemoved = "AccessibilityPopTextBuffRemoved";
        public const string AccessibilityPopTextDotAdded = "AccessibilityPopTextDotAdded";
        /// <summary>Arguments: actor, damage-over-time name, amount.</summary>
        public const string AccessibilityPopTextDotApplied = "AccessibilityPopTextDotApplied";
        public const string AccessibilityPopTextDotRemoved = "AccessibilityPopTextDotRemoved";
        public const string AccessibilityPopTextResistAlways = "AccessibilityPopTextResistAlways";
        public const string AccessibilityPopTextResistAttempt = "AccessibilityPopTextResistAttempt";
        /// <summary>Arguments: actor, amount.</summary>
        public const string AccessibilityPopTextStressDamage = "AccessibilityPopTextStressDamage";
        /// <summary>Arguments: actor, amount.</summary>
        public const string AccessibilityPopTextStressHeal = "AccessibilityPopTextStressHeal";
        /// <summary>Arguments: actor, overstress name.</summary>
        public const string AccessibilityPopTextOverstress = "AccessibilityPopTextOverstress";
        /// <summary>Argument: actor.</summary>
        public const string AccessibilityPopTextOverstressFallback = "AccessibilityPopTextOverstressFallback";
        /// <summary>Argument: actor.</summary>
        public const string AccessibilityPopTextDeathsDoorSurvive = "AccessibilityPopTextDeathsDoorSurvive";

        /// <summary>
        /// What the list separator key reads as when the table has no text for it (the key
        /// itself); the implicit separator is used then.
        /// </summary>
        public const string AccessibilitySeparator = AccessibilityListSeparator;

        // -- Separators and formats -----------------------------------------------------------
        public const string AccessibilityActorTextImplicitListSeparator = ", ";
        public const string AccessibilityActorTextSegmentSeparator = ". ";
        public const string AccessibilityActorTextMessageKeySeparator = ":";
        public const string CommonColonSeparator = ": ";
        public const string AccessibilityTokenParenthesisClose = ")";
        public const string AccessibilityArrow = " -> ";
        public const string AccessibilityActorTextEmptyLogText = "<empty>";
        public const string AccessibilityActorTextWholeNumberFormat = "0";
        public const string AccessibilityActorTextDecimalNumberFormat = "0.##";

        // -- Repeat-check key prefixes (logged, never spoken) ---------------------------------
        public const string AccessibilitySkillPresentationPrefix = "skill:";
        public const string AccessibilityPopTextTokenAddedPrefix = "token-added:";
        public const string AccessibilityActorTextPopTextTokenConsumedPrefix = "token-consumed:";
        public const string AccessibilityActorTextPopTextTokenRemovedPrefix = "token-removed:";
        public const string AccessibilityActorTextPopTextTokenNegatedPrefix = "token-negated:";
        public const string AccessibilityActorTextPopTextTokenReplacedPrefix = "token-replaced:";
        public const string AccessibilityPopTextBuffAddedPrefix = "buff-added:";
        public const string AccessibilityActorTextPopTextBuffRemovedPrefix = "buff-removed:";
        public const string AccessibilityPopTextDotAddedPrefix = "dot-added:";
        public const string AccessibilityActorTextPopTextDotAppliedPrefix = "dot-applied:";
        public const string AccessibilityActorTextPopTextDotRemovedPrefix = "dot-removed:";
        public const string AccessibilityActorTextPopTextResistPrefix = "resist:";
        public const string AccessibilityActorTextPopTextStressDamagePrefix = "stress-damage:";
        public const string AccessibilityActorTextPopTextStressHealPrefix = "stress-heal:";
        public const string AccessibilityActorTextPopTextDamagePrefix = "damage:";
        public const string AccessibilityActorTextPopTextHealPrefix = "heal:";
        public const string AccessibilityActorTextPopTextOverstressPrefix = "overstress:";
        public const string AccessibilityActorTextPopTextOverstressFallbackPrefix = "overstress-unnamed:";
        public const string AccessibilityActorTextPopTextDeathsDoorSurvivePrefix = "deaths-door-survived:";
        public const string AccessibilityActorTextDeathPrefix = "death:";
        public const string AccessibilityActorTextDeathFallbackPrefix = "death-unknown-actor:";

        // -- Game names -----------------------------------------------------------------------
        /// <summary>Resist id of the game that means no resist.</summary>
        public const string AccessibilityActorResistNone = "none";
        /// <summary>Prefixes of the game's localization keys; a name that still holds one is unlocalized.</summary>
        public const string DotPrefix = "dot_";
        public const string SpottedTokenPrefix = "spotted_token_";
        public const string BuffDescriptionPrefix = "buff_description_";
        public const string YokaibitInstancePrefix = "yokaibit_instance_";
        public const string AccessibilityActorTextOverstressDotNamePrefix = "overstress_dot_name_";
    }
}

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Fixed texts of the loadout navigator and the skill rank lines: log texts, one localization
    /// key (value equal to the name) and one game localization key.
    /// </summary>
    internal static class LocalizationKeys
    {
        // -- Loadout navigator: log -----------------------------------------------------
        /// <summary>Argument: the key that asked for the report.</summary>
        public const string LoadoutMessageFormat = "Loadout report requested by {0}";
        public const string LoadoutNameInputMessage = "Loadout name is being typed; the count is skipped.";
        public const string LoadoutNavigationEventSystemMissing = "Loadout navigation: no EventSystem.";
        public const string LoadoutNavigationFocusedPrefix = "Loadout navigation focused: ";
        /// <summary>Argument: control count.</summary>
        public const string LoadoutNavigationItemCountFormat = "Loadout controls: {0}";
        public const string LoadoutNavigationNoSelectable = "Loadout navigation: nothing selectable.";

        // -- Skill rank lines -----------------------------------------------------------
        /// <summary>Game localization key of the elemental rank line; argument: the ranks.</summary>
        public const string SkillAffixAnnouncerElemental = "skill_affix_elemental";
        /// <summary>Localization key; argument: the ranks.</summary>
        public const string SkillAffixAnnouncerLocationRelationFormat = "SkillAffixAnnouncerLocationRelationFormat";
        public const string SkillAffixAnnouncerNoSkill = "Skill ranks: no skill.";
        public const string SkillAffixAnnouncerRankInfoMissingPrefix = "Skill ranks: no rank info for skill ";
        public const string SkillAffixAnnouncerLocaleMissingPrefix = "Skill ranks: no location ranks for skill ";
        public const string SkillAffixAnnouncerLocaleResolveFailedPrefix = "Skill ranks: location ranks unreadable for skill ";
        public const string SkillAffixAnnouncerRanksMissingPrefix = "Skill ranks: no ranks for skill ";
        public const string SkillAffixAnnouncerLocalizationNotReadyPrefix = "Skill ranks: game localization not ready for key ";
        public const string SkillAffixAnnouncerLocaleKeyMissingPrefix = "Skill ranks: no game text for key ";
    }
}

namespace AccessibilityAnnouncements
{
    /// <summary>Log label for a boss-name element without text.</summary>
    internal static class AccessibleUiLabelIds
    {
        public const string BossName = "boss name";
    }

    /// <summary>Log label for a character sheet skill without text.</summary>
    internal static class CharacterSheetLabelIds
    {
        public const string Skill = "character sheet skill";
    }

    /// <summary>Localization key spoken for an element that has no text.</summary>
    internal static class CommonLabelIds
    {
        public const string NoText = "NoText";
    }

    /// <summary>Localization key of the memory inventory filter.</summary>
    internal static class InventoryArchiveLabelIds
    {
        public const string Memories = "Memories";
    }

    /// <summary>Log label for an item element without text.</summary>
    internal static class InventoryItemLabelIds
    {
        public const string Item = "item";
    }

    /// <summary>Log label for a button without text.</summary>
    internal static class UiLabelIds
    {
        public const string Button = "button";
    }

    /// <summary>The game's own localization key for a plain button.</summary>
    internal static class VanillaLocalizationKeys
    {
        public const string UiButton = "ui_button";
    }

    /// <summary>
    /// Localization keys of the torch completion summary (value equal to the name).
    /// </summary>
    internal static class InfernalTrialLabelIds
    {
        /// <summary>Arguments: title, boss flame count, task row count.</summary>
        public const string ValleyCompletionSummary = "ValleyCompletionSummary";
        /// <summary>Arguments: boss name, flame name.</summary>
        public const string ValleyCompletionItem = "ValleyCompletionItem";
        /// <summary>Argument: boss name.</summary>
        public const string RequiredBossMissing = "RequiredBossMissing";
        /// <summary>Argument: boss name.</summary>
        public const string RequiredBossComplete = "RequiredBossComplete";
        public const string CompletionUnavailable = "CompletionUnavailable";
    }

    /// <summary>Game library id of the unlock track that holds the infernal flames.</summary>
    internal static class InfernalTrialReferences
    {
        public const string UnlockTrackId = "infernal_trial_unlock_track";
    }
}

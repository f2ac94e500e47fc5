/*
 * Holds fixed strings for the biome overview, doom reset and boss dialog readers as compile-time
 * constants. They come in three blocks: names and keys the game defines, the mod's own Loc keys,
 * and log text. Many values are pieces rather than whole lines: prefixes and suffixes that wrap a
 * runtime id, format strings whose {n} placeholders need matching arguments, and fragments that
 * start with a comma or close a bracket opened by another member. A change to a game name or key
 * must follow the game's spelling exactly.
 */
namespace Accessibility
{
    /// <summary>
    /// Texts of the biome overview, doom reset and boss dialog readers. Members named *Field are
    /// GameUIBhv field names read by reflection; GameUIBiome*Title/*Text, GameUIBiome*DescriptionField
    /// and DoomResetContextConsequenceExpandedKey are data context keys; GameUIRunGoal*,
    /// BiomeOverviewLootCountFormat and DoomResetHaunting*/DoomResetConfirmLocKey are keys (or key
    /// parts) of the game's localization; GameUIRunGoalIcon* are goal icon names;
    /// GameUIBiomeCommandAction is an input action name. The members that go to Loc.Get are Loc
    /// keys; every other member is log text.
    /// </summary>
    internal static class Dd2Keys
    {
        /// <summary>
        /// The m_* values must match the GameUIBhv field names character for character, because a
        /// reflection lookup by name is case-sensitive by default and finds no near match.
        /// </summary>
        public const string GameUIBiomeNameField = "m_biomeName";
        public const string GameUIBiomeModifierNameField = "m_biomeModifierName";
        public const string GameUIBiomeRewardsField = "m_biomeRewards";
        public const string GameUIBiomeRewardItemField = "m_biomeRewardItem";
        public const string GameUIBiomePlayerGoalsField = "m_biomePlayerGoals";
        public const string GameUIBiomeContainerField = "m_biomeContainer";
        /// <summary>
        /// Unlike the m_* names above, these snake_case values are data context keys, so they
        /// follow that context's spelling and not C# field naming.
        /// </summary>
        public const string GameUIBiomeModifierTitle = "biome_modifier_title";
        public const string GameUIBiomeModifierDescriptionField = "biome_modifier_description";
        public const string GameUIBiomeGoalDescriptionField = "biome_goal_description";
        public const string GameUIBiomeLoreRewardText = "biome_lore_reward";
        public const string GameUIBiomeCommandAction = "BiomeOverview";
        /// <summary>
        /// Written in the Input System's angle-bracket layout form, as binding paths use it (for
        /// example &lt;Keyboard&gt;/space), so the brackets belong to the value.
        /// </summary>
        public const string GameUIBiomeKeyboardControlScheme = "<Keyboard>";
        /// <summary>
        /// These are icon names, so each must be spelled exactly as the game names the icon.
        /// </summary>
        public const string GameUIRunGoalIconObjective = "objective";
        public const string GameUIRunGoalIconDonut = "donut";
        public const string GameUIRunGoalIconCollectible = "collectible";
        public const string GameUIRunGoalLootMissing = "run_goal_loot_missing";
        public const string GameUIRunGoalSpawnableMissing = "run_goal_spawnable_missing";
        /// <summary>
        /// A collect key is GameUIRunGoalCollectPrefix, then the goal id, then
        /// GameUIRunGoalCollectSuffix; for id &lt;id&gt; the key starts
        /// run_goal_collect_&lt;id&gt;, with the underscore supplied by the prefix.
        /// </summary>
        public const string GameUIRunGoalCollectPrefix = "run_goal_collect_";
        public const string GameUIRunGoalCollectSuffix = "";
        public const string GameUIRunGoalLootTableDescription = "run_goal_loot_table";
        /// <summary>
        /// A localization key despite its Format name; the value holds no {n} placeholder of its
        /// own.
        /// </summary>
        public const string BiomeOverviewLootCountFormat = "biome_loot_count";
        public const string DoomResetContextConsequenceExpandedKey = "consequence_expanded";
        /// <summary>
        /// A haunting key is prefix + boss id + suffix, so boss id &lt;id&gt; gives
        /// boss_&lt;id&gt;_haunting; both underscores come from these two parts, not from the id.
        /// </summary>
        public const string DoomResetHauntingLocPrefix = "boss_";
        public const string DoomResetHauntingLocSuffix = "_haunting";
        public const string DoomResetConfirmLocKey = "doom_reset_confirm";

        /// <summary>
        /// From here to DoomResetActionSpeechFailed each value equals its member name; changing a
        /// value changes which Loc entry is looked up.
        /// </summary>
        public const string BiomeOverviewGoalReached = "BiomeOverviewGoalReached";
        public const string BiomeOverviewGoalInProgress = "BiomeOverviewGoalInProgress";
        public const string BiomeOverviewGoalFailed = "BiomeOverviewGoalFailed";
        public const string BiomeOverviewGoalStateUnknown = "BiomeOverviewGoalStateUnknown";
        public const string BiomeOverviewUnavailableSpeech = "BiomeOverviewUnavailableSpeech";
        public const string BossDialogOwnerScreenMissingSpeech = "BossDialogOwnerScreenMissingSpeech";
        public const string DoomResetBossDescriptionPrefix = "DoomResetBossDescriptionPrefix";
        public const string DoomResetHauntingPrefix = "DoomResetHauntingPrefix";
        public const string DoomResetConfirmStatus = "DoomResetConfirmStatus";
        public const string DoomResetActionSpeechFailed = "DoomResetActionSpeechFailed";

        /// <summary>
        /// Ends in an opening quote, and no member of this block holds the matching closing quote.
        /// </summary>
        public const string BiomeOverviewAnnouncedLogPrefix = "Biome overview announced: '";
        public const string BiomeOverviewClosedLogPrefix = "Biome overview closed: ";
        public const string BiomeOverviewClosedReason = "panel hidden";
        public const string BiomeOverviewHierarchyLabel = "Biome overview";
        /// <summary>
        /// These lowercase reasons have no full stop and read as the tail of
        /// BiomeOverviewUnavailablePrefix, for example "Biome overview unavailable: game UI
        /// missing".
        /// </summary>
        public const string BiomeOverviewGameUiMissing = "game UI missing";
        public const string BiomeOverviewSnapshotUnavailable = "snapshot unavailable";
        public const string BiomeOverviewUnavailablePrefix = "Biome overview unavailable: ";
        public const string BiomeOverviewStateMissing = "Biome overview: biome state missing.";
        public const string BiomeOverviewNoAnnouncement = "Biome overview: nothing to announce.";
        /// <summary>
        /// {0} is a length. With string.Format, passing fewer arguments than the placeholders need
        /// throws FormatException, so every *Format member here needs its full argument list.
        /// </summary>
        public const string BiomeOverviewCommandTextMissingFormat = "Biome overview: no keyboard binding (length {0}).";
        public const string BiomeOverviewPartyActorsMissing = "Biome overview: party actors missing.";
        public const string BiomeOverviewPlayerGoalObjectMissingFormat = "Biome overview: player goal {0} object missing.";
        public const string BiomeOverviewPlayerGoalActorMissingFormat = "Biome overview: player goal {0} actor missing.";
        /// <summary>
        /// Two arguments: the goal at {0} and the actor at {1}.
        /// </summary>
        public const string BiomeOverviewPlayerGoalDataMissingFormat = "Biome overview: player goal {0} of actor {1} has no data.";
        /// <summary>
        /// Four arguments: the goal at {0}, then the name, summary and attainment values at {1} to
        /// {3}, as the text labels them.
        /// </summary>
        public const string BiomeOverviewSafeTextMissingFormat = "Biome overview: player goal {0} text missing (name {1}, summary {2}, attainment {3}).";
        public const string BiomeOverviewLocalizationMissing = "Biome overview: game localization missing.";
        public const string BiomeOverviewInputUnavailable = "Biome overview: input system unavailable.";
        public const string BiomeOverviewInputMissingPrefix = "Biome overview: input action missing: ";
        public const string BiomeOverviewPrimaryBindingMissingPrefix = "Biome overview: no keyboard binding for ";
        public const string BiomeOverviewFieldMetadataMissingPrefix = "Biome overview: field not found: ";
        /// <summary>
        /// Two arguments: the field name at {0} and the failure text at {1}.
        /// </summary>
        public const string BiomeOverviewFieldReadFailedFormat = "Biome overview: reading field {0} failed: {1}";
        public const string BiomeOverviewFieldNullPrefix = "Biome overview: field is null: ";

        public const string DebugRelevantLogPrefix = "Doom reset dialog: ";
        public const string DebugRelevantSpeech = "Doom reset dialog";
        public const string BossDialogRootsSpeech = "Boss dialog selectables";
        public const string LoathingNarratorDebugKeysLog = "Loathing narration keys: ";
        public const string LoathingNarratorDebugSpeech = "Loathing narration";
        public const string NarrativeSegmentSeparator = ", ";
        public const string BossDialogOwnerScreenLogPrefix = "Boss dialog owner screen: ";
        /// <summary>
        /// Starts with a comma, so it continues an owner screen line, for example "Boss dialog
        /// owner screen: A, reset screen: B".
        /// </summary>
        public const string BossDialogResetScreenRootLogPrefix = ", reset screen: ";
        public const string BossDialogSelectableListLogFormat = "Boss dialog selectables: {0}";
        public const string BossDialogSelectableNullLogFormat = "Boss dialog selectable {0} is null.";
        public const string BossDialogSelectableLogFormat = "Boss dialog selectable {0}: {1}";
        /// <summary>
        /// These three fragments each start with a comma and take two arguments, so they extend a
        /// selectable line, for example "Boss dialog selectable 2: Name, type: Button, active:
        /// True".
        /// </summary>
        public const string BossDialogComponentLogFormat = ", type: {0}, active: {1}";
        public const string BossDialogStateLogFormat = ", enabled: {0}, interactable: {1}";
        public const string BossDialogNavigationLabelLogFormat = ", navigation: {0}, text: {1}";
        public const string BossDialogOwnerScreenMissingLogPrefix = "Boss dialog owner screen missing: ";
        public const string BossDialogNameMissing = "(none)";
        public const string TransformPathSeparator = "/";

        public const string DoomResetWidgetMissing = "doom reset widget missing";
        public const string DoomResetScreenMissing = "doom reset screen missing";
        public const string DoomResetButtonMissing = "doom reset button missing";
        public const string DoomResetOwnerScreenFieldMissing = "owner screen field not found";
        /// <summary>
        /// Holds a {0} placeholder although its name lacks Format. It reads correctly only after
        /// string.Format with one argument; appended as it stands, it shows the braces.
        /// </summary>
        public const string DoomResetOwnerScreenReadFailed = "reading the owner screen failed: {0}";
        public const string DoomResetActivatedLogPrefix = "Doom reset dialog activated: '";
        public const string DoomResetActivatedLogSuffix = "'";
        public const string DoomResetAnnouncementReasonScreenActivated = "screen activated";
        public const string DoomResetAnnouncementReasonAfterSubtitle = "subtitle closed";
        public const string DoomResetAnnouncementReasonLogPrefix = "Doom reset announced, reason: ";
        /// <summary>
        /// Starts with a comma and opens a quote that DoomResetAnnouncementTextLogSuffix closes,
        /// for example "Doom reset announced, reason: subtitle closed, text: '…'".
        /// </summary>
        public const string DoomResetAnnouncementTextLogFormat = ", text: '";
        public const string DoomResetAnnouncementTextLogSuffix = "'";
        public const string DoomResetRepeatWaitForSubtitle = "Doom reset announcement waits for the subtitle to close.";
        public const string DoomResetRepeatSubtitleClosed = "Subtitle closed; repeating the doom reset announcement.";
        public const string DoomResetCompletedLogPrefix = "Subtitle shown over the doom reset dialog: ";
        public const string DoomResetUninitializedLog = "Doom reset dialog released.";
        public const string DoomResetSelectionSpeechSuppressedLog = "Doom reset button selection not spoken.";
        public const string DoomResetRuntimeStateMissingLog = "run, boss or game localization missing";
        /// <summary>
        /// Opens a parenthesis that only DoomResetBossLocaleMissingLogFormat closes, and each takes
        /// {0} and {1}. Formatting one without the other leaves the bracket unbalanced.
        /// </summary>
        public const string DoomResetSafeTextMissingLogFormat = "doom reset text missing (boss {0}, consequence {1}";
        public const string DoomResetBossLocaleMissingLogFormat = ", haunting {0}, confirm {1})";
        /// <summary>
        /// These prefixes end in a colon and space, so a field name follows them directly.
        /// </summary>
        public const string DoomResetFieldMissingPrefix = "field not found: ";
        public const string DoomResetFieldNullPrefix = "field is null: ";
        public const string DoomResetFieldReadFailedLogFormat = "reading field {0} failed: {1}";
        public const string DoomResetEventSystemMissingLog = "no event system";
        public const string DoomResetButtonLifecycleChangedSelectionLog = "doom reset button is no longer usable";
        public const string DoomResetSelectedButtonLogPrefix = "Doom reset button selected: ";
        public const string DoomResetCommittedButtonMissingLogPrefix = "Doom reset dialog unavailable: ";
    }
}

namespace Dd2Accessibility
{
    /// <summary>
    /// Fixed texts of the battle-continue dialog announcer and the stage coach torch announcer:
    /// localization keys (value equal to the name), game field and data-context names, and log
    /// texts.
    /// </summary>
    public static class Constants
    {
        // -- Shared -----------------------------------------------------------------
        public const string Space = " ";
        /// <summary>Localization key of the separator between list items.</summary>
        public const string ListSeparator = "ListSeparator";
        /// <summary>Format of a float data-context value.</summary>
        public const string FloatPrecision = "0.##";
        /// <summary>Device name carried by the input values the add-on builds for the dialog.</summary>
        public const string AssetPlayerId = "Keyboard";

        // -- Stage coach torch --------------------------------------------------------
        public const string DataContextField = "m_dataContext";
        public const string HoverStateField = "m_uiHoverState";
        public const string DataContextValuesField = "m_readDataContextValues";
        /// <summary>Data-context keys of the torch widget.</summary>
        public const string TorchCount = "torch_count";
        public const string TorchCountRequired = "torch_count_required";
        public const string TownName = "town_name";
        public const string NextTownName = "next_town_name";
        public const string TorchCountProgress = "TorchCountProgress";
        public const string CurrentMap = "CurrentMap";
        public const string NextMap = "NextMap";
        public const string TorchCountDataUnavailable = "TorchCountDataUnavailable";
        public const string MissingStageCoachTorchUiField = "Stage coach torch field not found: ";
        /// <summary>Arguments: field name, exception.</summary>
        public const string StageCoachTorchUiFieldReadFailedExceptionFormat = "Reading stage coach torch field {0} failed: {1}";
        /// <summary>Arguments: whether the current count and the required count were present.</summary>
        public const string TorchDataMissingCountsFormat = "Torch counts missing: current present={0}, required present={1}";
        /// <summary>Argument: hover state instance id.</summary>
        public const string TorchHoverChangedWithoutOwnerFormat = "Torch hover changed with no registered torch widget, hover state {0}";

        // -- Battle-continue dialog: spoken -------------------------------------------
        public const string OpenNextMapConfirmationBattleParts = "OpenNextMapConfirmationBattleParts";
        public const string OpenNextMapConfirmationBattleProgress = "OpenNextMapConfirmationBattleProgress";
        public const string OpenNextMapConfirmationLootSection = "OpenNextMapConfirmationLootSection";
        public const string OpenNextMapConfirmationChoices = "OpenNextMapConfirmationChoices";
        public const string OpenNextMapConfirmationFocusedButton = "OpenNextMapConfirmationFocusedButton";
        public const string OpenNextMapConfirmationFocusedRewardButton = "OpenNextMapConfirmationFocusedRewardButton";
        public const string OpenNextMapConfirmationFocusedButtonDataUnavailable = "OpenNextMapConfirmationFocusedButtonDataUnavailable";

        // -- Battle-continue dialog: input --------------------------------------------
        /// <summary>Action name passed to the dialog's immediate action.</summary>
        public const string OpenNextMapConfirmationImmediateActionName = "ImmediateAction";
        public const string OpenNextMapConfirmationActionSquare = "Square (continue)";
        public const string OpenNextMapConfirmationActionCircle = "Circle (decline)";

        // -- Battle-continue dialog: log ----------------------------------------------
        public const string OpenNextMapConfirmationUnsupported = "Battle-continue dialog not handled: ";
        public const string OpenNextMapConfirmationDialogNull = "the dialog is null.";
        public const string OpenNextMapConfirmationRequiredOwnerDataUnavailable = "a dialog part could not be read.";
        public const string OpenNextMapConfirmationMissingTitleOpponents = "the title or the opponents text is blank.";
        public const string OpenNextMapConfirmationCombatScenarioUnavailable = "no combat scenario data.";
        /// <summary>Arguments: battle number, total battles.</summary>
        public const string OpenNextMapConfirmationInvalidBattleProgressFormat = "battle {0} of {1} is out of range.";
        public const string OpenNextMapConfirmationMissingChoiceData = "the continue or decline label or the continue key is missing.";
        public const string OpenNextMapConfirmationMissingSectionLabel = "no loot section label for key ";
        /// <summary>Arguments: section label key, reward index.</summary>
        public const string OpenNextMapConfirmationInvalidRewardInSection = "invalid reward in section {0} at index {1}.";
        /// <summary>Arguments: section label key, reward index.</summary>
        public const string OpenNextMapConfirmationMissingRewardLabel = "reward without a name in section {0} at index {1}.";
        public const string OpenNextMapConfirmationEmptyRewardButton = "the focused reward holds no valid item.";
        public const string OpenNextMapConfirmationRewardSectionUnknown = "the focused reward is in neither loot section.";
        public const string OpenNextMapConfirmationIncompleteRewardLabels = "the focused reward's section or name is missing.";
        public const string OpenNextMapConfirmationEventSystemUnavailable = "no event system.";
        public const string OpenNextMapConfirmationContinueButtonMissingOrDisabled = "the continue button is missing or disabled.";
        public const string OpenNextMapConfirmationInvokeMethodUnavailable = "the immediate action method was not found.";
        public const string OpenNextMapConfirmationMissingField = "dialog field not found: ";
        public const string OpenNextMapConfirmationMissingValue = "dialog field is empty: ";
        /// <summary>Arguments: field name, exception.</summary>
        public const string OpenNextMapConfirmationFieldReadFailedExceptionFormat = "Reading dialog field {0} failed: {1}";
        /// <summary>Arguments: action title, exception.</summary>
        public const string OpenNextMapConfirmationInvokeFailedExceptionFormat = "Dialog action {0} failed: {1}";
        /// <summary>Arguments: whether the continue button has focus.</summary>
        public const string OpenNextMapConfirmationMissingFocusLabel = "no label for the focused button (continue={0}).";
        /// <summary>Arguments: whether the continue button has focus, spoken text.</summary>
        public const string OpenNextMapConfirmationFocusChanged = "Dialog focus changed (continue={0}): {1}";
        public const string OpenNextMapConfirmationLog = "Battle-continue dialog announced: ";
        public const string OpenNextMapConfirmationNotGamepad = "Battle-continue dialog: no gamepad, focus left as it is.";
        public const string OpenNextMapConfirmationInputChange = "Battle-continue dialog closed.";
        public const string OpenNextMapConfirmationFocusContinue = "Battle-continue dialog: focus to continue button ";
        public const string OpenNextMapConfirmationInvoked = "Dialog action invoked: ";
    }
}

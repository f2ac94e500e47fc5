/*
 * Public compile-time string constants, grouped by screen or feature, that give the input code its
 * action names, log labels, log messages and key binding paths. Most groups follow one pattern: an
 * action name per direction or command, a ready and a stopped message for the hotkey group, and,
 * where a hotkey respects text entry, a skipped message. Because these are public const, C# copies
 * each value into every assembly that reads it at compile time, so changing a value means
 * rebuilding those assemblies too. Nothing here checks that two action names differ, so a new name
 * must be kept distinct by hand.
 */
namespace Dd2Accessibility.Input
{
    /// <summary>
    /// Fixed texts of InputHandler: hotkey action names, log labels, the ready, stopped and
    /// skipped log messages, and the key bindings that are not user settings. Every text here is
    /// for the log or the input system; nothing is spoken.
    /// </summary>
    public static class Mod
    {
        // -- Common ---------------------------------------------------------
        public const string InputLogLabel = "Input";
        /// <summary>
        /// Most skipped messages give a focused text field as the reason. This one gives held
        /// Shift, Ctrl or Alt instead, and its name ties it to Escape.
        /// </summary>
        public const string EscapeModifierActionSkippedMessage = "Skipped: Shift, Ctrl or Alt is held.";
        /// <summary>
        /// Lowercase, like UnknownValue. In a slot of the submit diagnostic below it would read,
        /// for example, "input focus=none".
        /// </summary>
        public const string NoneValue = "none";
        /// <summary>Action name given to the delegate values built from a hotkey press.</summary>
        public const string UnknownValue = "unknown";
        /// <summary>
        /// The parentheses make this text stand out in a log line, next to the names joined by the
        /// separator below.
        /// </summary>
        public const string MissingTransformValue = "(missing)";
        /// <summary>
        /// Joining Root, Menu and Button with this separator gives "Root/Menu/Button". Formatting
        /// the submit diagnostic below with Return, InnScreen, none and that path gives "Keyboard
        /// submit Return: screen=InnScreen, input focus=none, selected=Root/Menu/Button". The four
        /// placeholders are {0} to {3}, so a format call needs at least four arguments, or it
        /// throws FormatException.
        /// </summary>
        public const string TransformPathSeparator = "/";
        /// <summary>Arguments: key code, top screen name, input focus, selected object path.</summary>
        public const string KeyboardSubmitDiagnosticFormat = "Keyboard submit {0}: screen={1}, input focus={2}, selected={3}";

        // -- Bindings (input system paths) ----------------------------------
        /// <summary>
        /// Arrow keys are the primary navigation keys; the numpad keys are the fallbacks, the same
        /// pairing as Enter and numpad Enter for submit.
        /// </summary>
        public const string KeyboardUpBinding = "<Keyboard>/upArrow";
        /// <summary>
        /// Each binding is an input system control path: the device layout in angle brackets, then
        /// the control name after the slash. The compiler cannot check these strings, so a misspelt
        /// control name only shows up at run time.
        /// </summary>
        public const string KeyboardDownBinding = "<Keyboard>/downArrow";
        public const string KeyboardLeftBinding = "<Keyboard>/leftArrow";
        public const string KeyboardRightBinding = "<Keyboard>/rightArrow";
        /// <summary>
        /// The numpad fallbacks follow the arrows printed on the numpad keys: 8 up, 2 down, 4 left,
        /// 6 right.
        /// </summary>
        public const string KeyboardUpFallbackBinding = "<Keyboard>/numpad8";
        public const string KeyboardDownFallbackBinding = "<Keyboard>/numpad2";
        public const string KeyboardLeftFallbackBinding = "<Keyboard>/numpad4";
        public const string KeyboardRightFallbackBinding = "<Keyboard>/numpad6";
        /// <summary>
        /// Enter and numpad Enter are separate controls with their own paths, so covering both
        /// needs two bindings.
        /// </summary>
        public const string KeyboardSubmitBinding = "<Keyboard>/enter";
        public const string KeyboardSubmitFallbackBinding = "<Keyboard>/numpadEnter";
        /// <summary>
        /// Escape is the only back binding; unlike navigation and submit, it has no fallback path.
        /// </summary>
        public const string KeyboardBackBinding = "<Keyboard>/escape";
        /// <summary>Plain F6 toggles debug mode; Ctrl+F6 opens the debug scenario selector.</summary>
        public const string DebugModeBinding = "<Keyboard>/f6";
        /// <summary>Interaction of the Y action: a hold of half a second performs it.</summary>
        public const string InnGamepadYHoldInteraction = "hold(duration=0.5)";

        // -- Character sheet ------------------------------------------------
        public const string CharacterSheetDownActionName = "CharacterSheetDown";
        /// <summary>
        /// Each of the four directions has a plain action name and a Workaround action name, eight
        /// in all for the character sheet. The confirmation dialog and the pause menu repeat this
        /// full pairing.
        /// </summary>
        public const string CharacterSheetDownWorkaroundActionName = "CharacterSheetDownWorkaround";
        /// <summary>
        /// The character sheet has three hotkey groups, each with its own ready and stopped pair:
        /// keyboard parity, more info and tab cycling.
        /// </summary>
        public const string CharacterSheetKeyboardParityReadyMessage = "Character sheet keyboard parity hotkeys ready.";
        public const string CharacterSheetKeyboardParityStoppedMessage = "Character sheet keyboard parity hotkeys stopped.";
        public const string CharacterSheetLeftActionName = "CharacterSheetLeft";
        public const string CharacterSheetLeftWorkaroundActionName = "CharacterSheetLeftWorkaround";
        public const string CharacterSheetMoreInfoActionName = "CharacterSheetMoreInfo";
        public const string CharacterSheetMoreInfoReadyMessage = "Character sheet more info hotkeys ready.";
        public const string CharacterSheetMoreInfoStoppedMessage = "Character sheet more info hotkeys stopped.";
        /// <summary>
        /// Tab cycling has only next and previous names, with no Workaround twins.
        /// </summary>
        public const string CharacterSheetNextTabActionName = "CharacterSheetNextTab";
        public const string CharacterSheetPreviousTabActionName = "CharacterSheetPreviousTab";
        public const string CharacterSheetRightActionName = "CharacterSheetRight";
        public const string CharacterSheetRightWorkaroundActionName = "CharacterSheetRightWorkaround";
        public const string CharacterSheetTabCyclingReadyMessage = "Character sheet tab cycling hotkeys ready.";
        public const string CharacterSheetTabCyclingStoppedMessage = "Character sheet tab cycling hotkeys stopped.";
        public const string CharacterSheetUpActionName = "CharacterSheetUp";
        public const string CharacterSheetUpWorkaroundActionName = "CharacterSheetUpWorkaround";

        // -- Combat ---------------------------------------------------------
        public const string CombatActorMarkerSummaryActionName = "CombatActorMarkerSummary";
        /// <summary>
        /// Each combat log label is its action name split into words. For example,
        /// CombatActorMarkerSummary becomes "Combat actor marker summary".
        /// </summary>
        public const string CombatActorMarkerSummaryLogLabel = "Combat actor marker summary";
        public const string CombatActorMarkerSummaryReadyMessage = "Combat actor marker summary hotkeys ready.";
        /// <summary>
        /// Every combat skipped message ends with the same reason, "skipped: a text field has
        /// focus."
        /// </summary>
        public const string CombatActorMarkerSummarySkippedMessage = "Combat actor marker summary skipped: a text field has focus.";
        public const string CombatActorMarkerSummaryStoppedMessage = "Combat actor marker summary hotkeys stopped.";
        /// <summary>
        /// Current actor help has only this skipped message. Unlike the other combat features, it
        /// has no action name, log label, or ready and stopped texts here.
        /// </summary>
        public const string CombatCurrentActorHelpSkippedMessage = "Combat current actor help skipped: a text field has focus.";
        public const string CombatCurrentActorStatusActionName = "CombatCurrentActorStatus";
        public const string CombatCurrentActorStatusLogLabel = "Combat current actor status";
        public const string CombatCurrentActorStatusReadyMessage = "Combat current actor status hotkeys ready.";
        public const string CombatCurrentActorStatusStoppedMessage = "Combat current actor status hotkeys stopped.";
        public const string CombatNextActorActionName = "CombatNextActor";
        public const string CombatNextActorLogLabel = "Combat next actor";
        public const string CombatNextActorReadyMessage = "Combat next actor hotkeys ready.";
        public const string CombatNextActorSkippedMessage = "Combat next actor skipped: a text field has focus.";
        public const string CombatNextActorStoppedMessage = "Combat next actor hotkeys stopped.";
        /// <summary>
        /// Skill detail next and previous share this single ready and stopped pair, but each has
        /// its own action name, label and skipped message.
        /// </summary>
        public const string CombatSkillDetailBrowseReadyMessage = "Combat skill detail browse hotkeys ready.";
        public const string CombatSkillDetailBrowseStoppedMessage = "Combat skill detail browse hotkeys stopped.";
        public const string CombatSkillDetailNextActionName = "CombatSkillDetailNext";
        public const string CombatSkillDetailNextLogLabel = "Combat skill detail next";
        public const string CombatSkillDetailNextSkippedMessage = "Combat skill detail next skipped: a text field has focus.";
        public const string CombatSkillDetailPreviousActionName = "CombatSkillDetailPrevious";
        public const string CombatSkillDetailPreviousLogLabel = "Combat skill detail previous";
        public const string CombatSkillDetailPreviousSkippedMessage = "Combat skill detail previous skipped: a text field has focus.";

        // -- Confirmation dialog --------------------------------------------
        public const string ConfirmationDialogDownActionName = "ConfirmationDialogDown";
        /// <summary>
        /// Same eight-name pattern as the character sheet: a plain and a Workaround name for up,
        /// down, left and right.
        /// </summary>
        public const string ConfirmationDialogDownWorkaroundActionName = "ConfirmationDialogDownWorkaround";
        public const string ConfirmationDialogKeyboardNavigationReadyMessage = "Confirmation dialog keyboard navigation hotkeys ready.";
        public const string ConfirmationDialogKeyboardNavigationStoppedMessage = "Confirmation dialog keyboard navigation hotkeys stopped.";
        public const string ConfirmationDialogLeftActionName = "ConfirmationDialogLeft";
        public const string ConfirmationDialogLeftWorkaroundActionName = "ConfirmationDialogLeftWorkaround";
        public const string ConfirmationDialogRightActionName = "ConfirmationDialogRight";
        public const string ConfirmationDialogRightWorkaroundActionName = "ConfirmationDialogRightWorkaround";
        public const string ConfirmationDialogUpActionName = "ConfirmationDialogUp";
        public const string ConfirmationDialogUpWorkaroundActionName = "ConfirmationDialogUpWorkaround";

        // -- Current context help -------------------------------------------
        public const string CurrentContextHelpActionName = "CurrentContextHelp";
        public const string CurrentContextHelpLogLabel = "Current context help";
        public const string CurrentContextHelpReadyMessage = "Current context help hotkeys ready.";
        public const string CurrentContextHelpSkippedMessage = "Current context help skipped: a text field has focus.";
        public const string CurrentContextHelpStoppedMessage = "Current context help hotkeys stopped.";

        // -- Debug mode and scenario selector -------------------------------
        public const string DebugMenuBackMessage = "Back";
        /// <summary>
        /// Unlike the other messages, the debug menu texts are single words: Back, Confirm, Next,
        /// Previous.
        /// </summary>
        public const string DebugMenuConfirmMessage = "Confirm";
        public const string DebugMenuLogLabel = "Debug menu";
        public const string DebugMenuNextMessage = "Next";
        public const string DebugMenuPreviousMessage = "Previous";
        public const string DebugModeActionName = "DebugMode";
        public const string DebugScenarioBackActionName = "DebugScenarioBack";
        public const string DebugScenarioConfirmActionName = "DebugScenarioConfirm";
        /// <summary>
        /// Of the debug scenario actions, only confirm has a Workaround twin; back and the four
        /// directions have one name each.
        /// </summary>
        public const string DebugScenarioConfirmWorkaroundActionName = "DebugScenarioConfirmWorkaround";
        public const string DebugScenarioDownActionName = "DebugScenarioDown";
        public const string DebugScenarioLeftActionName = "DebugScenarioLeft";
        public const string DebugScenarioLogLabel = "Debug scenario";
        /// <summary>
        /// The selector has an opened message as well as its ready and stopped pair, so opening it
        /// is logged on its own line.
        /// </summary>
        public const string DebugScenarioOpenedMessage = "Debug scenario selector opened.";
        public const string DebugScenarioReadyMessage = "Debug scenario hotkeys ready.";
        public const string DebugScenarioRightActionName = "DebugScenarioRight";
        public const string DebugScenarioSelectorActionName = "DebugScenarioSelector";
        public const string DebugScenarioSkippedMessage = "Debug scenario skipped: a text field has focus.";
        public const string DebugScenarioStoppedMessage = "Debug scenario hotkeys stopped.";
        public const string DebugScenarioUpActionName = "DebugScenarioUp";

        // -- Hero select ----------------------------------------------------
        public const string HeroSelectFirstFocusDownActionName = "HeroSelectFirstFocusDown";
        /// <summary>
        /// Hero select has four first-focus directions, with no Workaround names.
        /// </summary>
        public const string HeroSelectFirstFocusLeftActionName = "HeroSelectFirstFocusLeft";
        public const string HeroSelectFirstFocusRightActionName = "HeroSelectFirstFocusRight";
        public const string HeroSelectFirstFocusUpActionName = "HeroSelectFirstFocusUp";
        public const string HeroSelectKeyboardFirstFocusReadyMessage = "Hero select keyboard first focus hotkeys ready.";
        public const string HeroSelectKeyboardFirstFocusStoppedMessage = "Hero select keyboard first focus hotkeys stopped.";

        // -- Hospital -------------------------------------------------------
        public const string HospitalKeyboardTabReadyMessage = "Hospital keyboard tab hotkeys ready.";
        /// <summary>
        /// Hospital tab cycling uses one ready and stopped pair for its next and previous actions.
        /// </summary>
        public const string HospitalKeyboardTabStoppedMessage = "Hospital keyboard tab hotkeys stopped.";
        public const string HospitalNextTabActionName = "HospitalNextTab";
        public const string HospitalPreviousTabActionName = "HospitalPreviousTab";

        // -- Inn ------------------------------------------------------------
        public const string InnFirstFocusDownActionName = "InnFirstFocusDown";
        /// <summary>
        /// The inn's first-focus directions mirror hero select: four plain names, no Workaround
        /// twins.
        /// </summary>
        public const string InnFirstFocusLeftActionName = "InnFirstFocusLeft";
        public const string InnFirstFocusRightActionName = "InnFirstFocusRight";
        public const string InnFirstFocusUpActionName = "InnFirstFocusUp";
        /// <summary>
        /// Gamepad X has a ready and stopped pair. Gamepad Y has only an action name, together with
        /// the hold interaction defined above.
        /// </summary>
        public const string InnGamepadXActionName = "InnGamepadX";
        public const string InnGamepadXReadyMessage = "Inn gamepad X hotkeys ready.";
        public const string InnGamepadXStoppedMessage = "Inn gamepad X hotkeys stopped.";
        public const string InnGamepadYActionName = "InnGamepadY";
        /// <summary>
        /// Inventory filter cycling and sub-screen cycling below each have their own ready and
        /// stopped pair.
        /// </summary>
        public const string InnInventoryFilterCyclingReadyMessage = "Inn inventory filter cycling hotkeys ready.";
        public const string InnInventoryFilterCyclingStoppedMessage = "Inn inventory filter cycling hotkeys stopped.";
        public const string InnInventoryNextFilterActionName = "InnInventoryNextFilter";
        public const string InnInventoryPreviousFilterActionName = "InnInventoryPreviousFilter";
        public const string InnKeyboardFirstFocusReadyMessage = "Inn keyboard first focus hotkeys ready.";
        public const string InnKeyboardFirstFocusStoppedMessage = "Inn keyboard first focus hotkeys stopped.";
        public const string InnSubScreenCyclingReadyMessage = "Inn sub-screen cycling hotkeys ready.";
        public const string InnSubScreenCyclingStoppedMessage = "Inn sub-screen cycling hotkeys stopped.";
        public const string InnSubScreenNextActionName = "InnSubScreenNext";
        public const string InnSubScreenPreviousActionName = "InnSubScreenPrevious";

        // -- Kingdom map ----------------------------------------------------
        public const string KingdomMapKeyboardCursorDownActionName = "KingdomMapKeyboardCursorDown";
        /// <summary>
        /// The kingdom map cursor has plain names only for up and down, and Workaround names only
        /// for left and right. It does not have the full eight-name set.
        /// </summary>
        public const string KingdomMapKeyboardCursorLeftWorkaroundActionName = "KingdomMapKeyboardCursorLeftWorkaround";
        public const string KingdomMapKeyboardCursorRightWorkaroundActionName = "KingdomMapKeyboardCursorRightWorkaround";
        public const string KingdomMapKeyboardCursorUpActionName = "KingdomMapKeyboardCursorUp";
        public const string KingdomMapKeyboardParityReadyMessage = "Kingdom map keyboard parity hotkeys ready.";
        public const string KingdomMapKeyboardParityStoppedMessage = "Kingdom map keyboard parity hotkeys stopped.";
        /// <summary>
        /// The kingdom map has no more-info ready or stopped text; its only pair is the keyboard
        /// parity one.
        /// </summary>
        public const string KingdomMapMoreInfoActionName = "KingdomMapMoreInfo";

        // -- Minimap --------------------------------------------------------
        public const string MinimapDownActionName = "MinimapDown";
        /// <summary>
        /// The minimap has four plain direction names, with one ready and stopped pair for
        /// browsing.
        /// </summary>
        public const string MinimapKeyboardBrowseReadyMessage = "Minimap keyboard browse hotkeys ready.";
        public const string MinimapKeyboardBrowseStoppedMessage = "Minimap keyboard browse hotkeys stopped.";
        public const string MinimapLeftActionName = "MinimapLeft";
        public const string MinimapRightActionName = "MinimapRight";
        public const string MinimapUpActionName = "MinimapUp";

        // -- Pause menu -----------------------------------------------------
        public const string PauseMenuKeyboardDownActionName = "PauseMenuKeyboardDown";
        /// <summary>
        /// The pause menu repeats the full pairing: a plain and a Workaround name for each of the
        /// four directions.
        /// </summary>
        public const string PauseMenuKeyboardDownWorkaroundActionName = "PauseMenuKeyboardDownWorkaround";
        public const string PauseMenuKeyboardLeftActionName = "PauseMenuKeyboardLeft";
        public const string PauseMenuKeyboardLeftWorkaroundActionName = "PauseMenuKeyboardLeftWorkaround";
        public const string PauseMenuKeyboardNavigationReadyMessage = "Pause menu keyboard navigation hotkeys ready.";
        public const string PauseMenuKeyboardNavigationStoppedMessage = "Pause menu keyboard navigation hotkeys stopped.";
        public const string PauseMenuKeyboardRightActionName = "PauseMenuKeyboardRight";
        public const string PauseMenuKeyboardRightWorkaroundActionName = "PauseMenuKeyboardRightWorkaround";
        public const string PauseMenuKeyboardUpActionName = "PauseMenuKeyboardUp";
        public const string PauseMenuKeyboardUpWorkaroundActionName = "PauseMenuKeyboardUpWorkaround";

        // -- Profile creation -----------------------------------------------
        public const string ProfileCreationConfirmActionName = "ProfileCreationConfirm";
        /// <summary>
        /// Profile creation has a single confirm command with a plain and a Workaround name.
        /// </summary>
        public const string ProfileCreationConfirmReadyMessage = "Profile creation confirm hotkeys ready.";
        public const string ProfileCreationConfirmStoppedMessage = "Profile creation confirm hotkeys stopped.";
        public const string ProfileCreationConfirmWorkaroundActionName = "ProfileCreationConfirmWorkaround";

        // -- Speech history -------------------------------------------------
        public const string SpeechHistoryNextActionName = "SpeechHistoryNext";
        /// <summary>
        /// As in combat, each speech history log label is its action name split into words, and
        /// each skipped message names a focused text field.
        /// </summary>
        public const string SpeechHistoryNextLogLabel = "Speech history next";
        public const string SpeechHistoryNextSkippedMessage = "Speech history next skipped: a text field has focus.";
        public const string SpeechHistoryPreviousActionName = "SpeechHistoryPrevious";
        public const string SpeechHistoryPreviousLogLabel = "Speech history previous";
        public const string SpeechHistoryPreviousSkippedMessage = "Speech history previous skipped: a text field has focus.";
        public const string SpeechHistoryReadyMessage = "Speech history hotkeys ready.";
        public const string SpeechHistoryStoppedMessage = "Speech history hotkeys stopped.";

        // -- Stage coach ----------------------------------------------------
        public const string StageCoachKeyboardTabReadyMessage = "Stage coach keyboard tab hotkeys ready.";
        /// <summary>
        /// Stage coach tab cycling matches the hospital: next and previous names with one ready and
        /// stopped pair.
        /// </summary>
        public const string StageCoachKeyboardTabStoppedMessage = "Stage coach keyboard tab hotkeys stopped.";
        public const string StageCoachNextTabActionName = "StageCoachNextTab";
        public const string StageCoachPreviousTabActionName = "StageCoachPreviousTab";
    }
}

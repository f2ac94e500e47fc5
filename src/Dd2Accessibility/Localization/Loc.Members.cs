/*
 * Gathers the string constants of Loc outside the Log and Mods groups. These are keys of the mod's
 * JSON tables, keys in the game's report-screen style, separators and placeholder words, and
 * English log texts for the data context, report screen, store and story code. Keys resolve
 * through Loc.Str, which matches exactly against the loaded table and falls back to the key
 * string. The log texts come in three kinds: full sentences, prefixes and suffixes meant to be
 * joined around a name, and bare lowercase reasons meant to be dropped into another message.
 */
namespace Dd2Accessibility.Localization
{
    public static partial class Loc
    {
        // -- Keys of this table ---------------------------------------------------
        public const string AccessibilityMenuScanInactive = "AccessibilityMenuScanInactive";
        /// <summary>
        /// Each key in this group equals its constant name, so a table entry must be spelled the
        /// same way. When the loaded table lacks it, Loc.Str returns the identifier itself, for
        /// example "KingdomMapUnavailable".
        /// </summary>
        public const string KingdomMapUnavailable = "KingdomMapUnavailable";
        public const string MenuChanged = "MenuChanged";
        public const string PatchNotesBottom = "PatchNotesBottom";
        public const string PatchNotesInputUnavailable = "PatchNotesInputUnavailable";
        public const string PatchNotesMissing = "PatchNotesMissing";
        public const string PatchNotesNoPreviousPage = "PatchNotesNoPreviousPage";
        /// <summary>Formatted with the page number and the page count.</summary>
        public const string PatchNotesPageFormat = "PatchNotesPageFormat";
        public const string PatchNotesTop = "PatchNotesTop";
        public const string ReportBuildFailed = "ReportBuildFailed";
        public const string ReportSubmitCapturing = "ReportSubmitCapturing";
        public const string StoryProgressed = "StoryProgressed";

        // -- Keys of the game's localization (report screen) -----------------------
        public const string ReportAddScreenshot = "user_report_screen_add_screenshot";
        /// <summary>
        /// Values like this one are lowercase game keys that differ from the constant name. Loc.Str
        /// yields text only if the loaded table holds that exact key; otherwise it returns the key,
        /// for example "user_report_screen_attach_log_files".
        /// </summary>
        public const string ReportAttachLogFiles = "user_report_screen_attach_log_files";
        public const string ReportAttachSaveFiles = "user_report_screen_attach_save_files";
        public const string ReportAvailable = "ReportAvailable";
        public const string ReportCancel = "user_report_screen_cancel";
        public const string ReportDescriptionLabel = "user_report_screen_description";
        public const string ReportSubmit = "user_report_screen_submit";
        public const string ReportSubmitSuccess = "ReportSubmitSuccess";
        public const string ReportSubmitting = "user_report_screen_submit_progress_msg";
        public const string ReportSummaryLabel = "user_report_screen_summary";
        public const string ReportTitle = "user_report_screen_title";

        // -- Separators and placeholders -------------------------------------------
        public const string ControlPathSeparator = "/";
        /// <summary>
        /// Joins a name to its value, for example "Stun" + ": " + "50%" gives "Stun: 50%".
        /// </summary>
        public const string ListItemNameSeparator = ": ";
        /// <summary>Joins spoken items.</summary>
        public const string ListItemSeparator = ", ";
        public const string NA = "n/a";
        public const string None = "none";
        /// <summary>
        /// Has the same value as ControlPathSeparator but is a separate constant, so changing one
        /// leaves the other as it is.
        /// </summary>
        public const string PathSeparator = "/";

        // -- Log texts: data context -----------------------------------------------
        public const string DataContextDisallowedKey = "Data context key not allowed: ";
        public const string DataContextFieldMissing = "Data context field not found: ";
        public const string DataContextInstanceNull = "No instance to read the data context from: ";
        public const string DataContextNull = "Data context is null: ";
        public const string DataContextNullKey = "No data context for key ";
        /// <summary>
        /// The prefix and suffix wrap a name before a detail: "Data context read failed: " + name +
        /// ": " + detail.
        /// </summary>
        public const string DataContextReadFailedPrefix = "Data context read failed: ";
        public const string DataContextReadFailedSuffix = ": ";
        /// <summary>
        /// Both tails begin with punctuation or a space and end in a period, so they close a
        /// sentence started by one of the "key " prefixes above.
        /// </summary>
        public const string DataContextValueLookupSuffix = " (value lookup).";
        public const string DataContextValueReplacementSuffix = "; using an empty value.";
        public const string DataContextValuesFieldMissing = "Data context values field not found.";
        public const string DataContextValuesMissingKey = "Data context values missing for key ";
        public const string DataContextWrongType = "Data context has the wrong type: ";

        // -- Log texts: report screen ----------------------------------------------
        public const string NoActiveReport = "no active report form";
        public const string ReportCategoryUnreadable = "report category could not be read";
        /// <summary>Formatted with the number of controls found.</summary>
        public const string ReportControlCountMismatch = "expected 8 report controls, found {0}";
        public const string ReportFailed = "no report screen";
        public const string ReportFocusCaptured = "Report: focus saved at ";
        public const string ReportFocusKept = "Report: focus kept at ";
        public const string ReportFocusOptionsMenu = "Report: focus returned to the options menu.";
        public const string ReportFocusRestoreSkipped = "Report: focus restore skipped, not in keyboard mode.";
        public const string ReportFocusRestored = "Report: focus restored to ";
        public const string ReportFocusSummary = "Report: summary field focused.";
        public const string ReportFormName = "report form";
        public const string ReportLocalizationMissing = "no report text for key ";
        public const string ReportLocalizationUnavailable = "report text unavailable for key ";
        public const string ReportNavigationApplied = "Report: keyboard navigation applied.";
        public const string ReportNavigationFailure = "Report navigation failed: ";
        public const string ReportOpened = "Report: screen opened.";
        public const string ReportPointerNavigationRestored = "Report: navigation restored.";
        public const string ReportRepairMissingControls = "report controls missing";
        public const string ReportRestoreNoScreen = "Report: focus not restored, no screen on top.";
        public const string ReportRestoreUnavailable = "focus restore unavailable";
        /// <summary>
        /// Lowercase phrases with no period, like this group, are reasons for filling into another
        /// message rather than lines of their own.
        /// </summary>
        public const string ReportRuntimeNoScreenStack = "no screen stack";
        public const string ReportRuntimeNoSelection = "no selection before the report";
        public const string ReportRuntimeSelectionInvalid = "selection before the report cannot be restored";
        public const string ReportSavedFocusUnavailable = "saved focus no longer available";
        public const string ReportScreenChanged = "screen changed since the report opened";
        public const string ReportScreenName = "report screen";
        /// <summary>
        /// Joins a control name to a screen name. For example "Report: focus saved at " + "Summary"
        /// + " on screen " + "Options" gives "Report: focus saved at Summary on screen Options".
        /// </summary>
        public const string ReportScreenSeparator = " on screen ";
        public const string ReportStateActive = "Report: report state active.";
        public const string ReportSubmitShortcutUsed = "Report submit shortcut used.";
        public const string ReportSubscribed = "Report: listeners subscribed.";
        public const string ReportUnsubscribed = "Report: listeners unsubscribed.";

        // -- Log texts: store navigation (reasons, prefixes, format) ---------------
        public const string StoreChangedBeforeScan = "store changed";
        public const string StoreClosed = "store closed";
        public const string StoreHoverScanStarted = "item hover";
        public const string StoreInputRecovery = "gamepad active again";
        public const string StoreInventoryFocusScanFailed = "Store inventory focus scan failed.";
        public const string StoreInventoryFocusScanStarted = "inventory focus";
        public const string StoreInventoryScanStarted = "inventory scan";
        public const string StoreKeyboardScanRefreshing = "keyboard rescan";
        public const string StoreMouseScanStarted = "item click";
        public const string StoreNavigationContext = "store navigation: ";
        public const string StoreNavigationFailed = "navigation not applied: ";
        public const string StoreNoEventSystem = "Store selection skipped, no event system: ";
        public const string StoreNotGamepad = "gamepad no longer active";
        /// <summary>Formatted with the reason and the number of selectables linked.</summary>
        public const string StoreScanComplete = "Store scan complete ({0}): {1} items linked.";
        public const string StoreScanEmpty = "Store scan found no items: ";
        /// <summary>
        /// Ends in ": " so a second reason can follow, for example "rescan: " + "store changed".
        /// </summary>
        public const string StoreScanRefreshing = "rescan: ";
        public const string StoreScanStarted = "store scan";
        public const string StoreSelectedIndex = "Store selection, ";

        // -- Log texts: story screens ----------------------------------------------
        public const string StoryChoiceButtonMissing = "Story choice: no button.";
        public const string StoryChoiceSpoken = "Story choice spoken: ";
        public const string StoryChoiceTextEmpty = "Story choice: no text.";
        public const string StoryChoiceTitleMissing = "Story: no title.";
        public const string StoryChoiceTitleSpoken = "Story title spoken: ";
        public const string StoryClosed = "Story closed.";
        public const string StoryOutcomePreviewNoValues = "Story outcome preview: no values.";
        public const string StoryOutcomePreviewSpoken = "Story outcome preview spoken: ";
        public const string StoryPreviewBarMissing = "Story outcome preview: no preview bar.";
        /// <summary>
        /// Ends in "on " so the name of the object lacking a context can be appended.
        /// </summary>
        public const string StoryPreviewChipContextMissing = "Story outcome preview: no data context on ";
        public const string StoryPreviewMembersFieldMissing = "Story outcome preview: members field not found.";
        public const string StoryPreviewMembersUnavailable = "Story outcome preview: members unavailable.";
    }
}

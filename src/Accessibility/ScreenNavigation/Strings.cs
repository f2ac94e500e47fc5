/*
 * Holds the fixed strings of the main menu focus and minimap readers, plus the driving lock's log
 * lines, in three nested static classes. Most values are log text. A few are game object names,
 * MinimapMgrBhv field names, a data context key and localization key pieces, and these must match
 * the game's own spellings. Many log members are fragments (prefixes, separators and {n} format
 * strings) meant to be joined with runtime values, so their leading and trailing spaces and
 * punctuation matter.
 */
namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Texts of the main menu focus and minimap readers: log lines, game object and field names
    /// the readers look up, and the keys of what they speak.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Used by MainMenuFocus. The Button* names are the game objects' names, matched exactly;
        /// AvailableFocusNotFound is a Loc key; FocusReason* are the reasons written in the log.
        /// </summary>
        internal static class MenuAccessibility
        {
            public const string ButtonNewGame = "NewGameButton";
            /// <summary>
            /// ButtonLoadingText names an object called LoadingText; it sits among the Button*
            /// names and is matched the same way.
            /// </summary>
            public const string ButtonLoadingText = "LoadingText";
            public const string ButtonJoinGame = "JoinGameButton";
            public const string ReplacementButtonSecond = "ReplacementButton2";
            public const string ReplacementButtonThird = "ReplacementButton3";
            /// <summary>
            /// The one Loc key in this block; like the mod's other Loc keys, its value equals its
            /// name.
            /// </summary>
            public const string AvailableFocusNotFound = "AvailableFocusNotFound";

            /// <summary>
            /// These lowercase reasons follow a prefix such as FocusReasonReplacementPrefix or
            /// EventSystemMissingPrefix, for example "Main menu focus moved, reason: screen
            /// opened".
            /// </summary>
            public const string FocusReasonScreenChanged = "screen changed";
            public const string FocusReasonScreenOpened = "screen opened";
            public const string FocusReasonScreenClosed = "screen closed";
            public const string FocusReasonScreenReopened = "screen reopened";
            public const string FocusReasonDefaultRequested = "default focus requested";
            public const string FocusReasonGamepadReturned = "gamepad returned";
            public const string FocusReasonTransitionStopped = "transition stopped";
            /// <summary>
            /// Despite its FocusReason name, this value is a whole sentence ending in a full stop,
            /// not a reason fragment.
            /// </summary>
            public const string FocusReasonTransitionStart = "Main menu transition started.";
            public const string FocusReasonReplacementPrefix = "Main menu focus moved, reason: ";
            /// <summary>
            /// Starts with a space and has no comma, so whatever it follows must not end in a space
            /// of its own.
            /// </summary>
            public const string MoveFocusTargetSeparator = " target: ";
            public const string NavigationReasonPrefix = "Main menu: ";
            /// <summary>
            /// Three arguments, in the order the text labels them: reason, candidates and campaign
            /// focusable.
            /// </summary>
            public const string FocusPolicyFormatApplied = "Main menu focus policy applied, reason: {0}, candidates: {1}, campaign focusable: {2}";
            public const string FocusFailureLogPrefix = "Main menu focus failure: ";
            public const string ScreenMissing = "Main menu screen is missing.";
            public const string NoTrackedScreen = "No main menu screen is tracked.";
            public const string FailureMainMenuPlayableMissing = "Main menu transition director is missing.";
            public const string NoFocusableMenuButtonsFound = "No focusable main menu button found.";
            public const string NoCandidatesPrefix = "No main menu focus candidates, reason: ";
            public const string EventSystemFailure = "No event system to focus the main menu.";
            public const string EventSystemMissingPrefix = "No event system to focus the main menu, reason: ";
            public const string DefaultFocusAppliedPrefix = "Main menu default focus: ";
            public const string TransitionFocusTargetMissing = "Join game button not found after the transition.";
            public const string TransitionEventSystemMissing = "No event system after the transition.";
            public const string TransitionFocusAppliedPrefix = "Main menu focus after the transition: ";
            public const string InteractableNoScreenPrefix = "Campaign button unchanged, no tracked screen, reason: ";
            public const string InteractableCampaignMissingPrefix = "Campaign button unchanged, button missing, reason: ";
            /// <summary>
            /// Two arguments: the interactable value at {0} and the reason at {1}.
            /// </summary>
            public const string InteractableFormatChanged = "Campaign button interactable: {0}, reason: {1}";
            public const string MouseFocusReleased = "Not a gamepad; main menu navigation restored.";
            public const string MenuObjectsFieldMissing = "Main menu buttons field not found.";
            /// <summary>
            /// Each *FormatReadFailed member takes one argument, the failure text, at {0}.
            /// </summary>
            public const string MenuObjectsFormatReadFailed = "Reading the main menu buttons failed: {0}";
            public const string CampaignFieldMissing = "Campaign button field not found.";
            public const string CampaignFormatReadFailed = "Reading the campaign button failed: {0}";
            public const string FriendsListFieldMissing = "Friends list field not found.";
            public const string FriendsListObjectMissing = "Friends list object is missing.";
            public const string FriendsListSelectableMissing = "Friends list has no selectable.";
            public const string FriendsListFormatReadFailed = "Reading the friends list failed: {0}";
            /// <summary>
            /// With PathSeparator, names of a path join as A/B/C, and (none) takes the place of a
            /// missing transform name.
            /// </summary>
            public const string MissingTransformName = "(none)";
            public const string PathSeparator = "/";
        }

        /// <summary>
        /// Used by MinimapSpeech. Field* name MinimapMgrBhv fields read by reflection,
        /// DataContextKeyLocationData is a data context key, BossName* and LocKeySubType* build
        /// game localization keys, DrivingLockedSpeech is a Loc key.
        /// </summary>
        internal static class MinimapAccessibility
        {
            /// <summary>
            /// These must match MinimapMgrBhv's field names exactly, since a reflection lookup by
            /// name is case-sensitive by default.
            /// </summary>
            public const string FieldBiomeLabel = "m_biomeLabel";
            public const string FieldCurrentTooltip = "m_currentTooltip";
            public const string DataContextKeyLocationData = "location_data";
            /// <summary>
            /// A boss name key is BossNameKeyPrefix + boss id + BossNameKeySuffix, so boss id
            /// &lt;id&gt; gives boss_&lt;id&gt;_name.
            /// </summary>
            public const string BossNameKeyPrefix = "boss_";
            public const string BossNameKeySuffix = "_name";
            /// <summary>
            /// The sub-type part is LocKeySubTypePrefix + sub-type + LocKeySubTypeSuffix, so
            /// sub-type &lt;s&gt; adds _&lt;s&gt; followed by the suffix.
            /// </summary>
            public const string LocKeySubTypePrefix = "_";
            public const string LocKeySubTypeSuffix = "";
            public const string DrivingLockedSpeech = "DrivingLockedSpeech";

            /// <summary>
            /// Despite the Format and NodeFormat names, these messages have no placeholder, so
            /// string.Format with no arguments returns them unchanged.
            /// </summary>
            public const string FormatMissing = "Minimap opened without a minimap.";
            public const string FormatNotShowing = "Minimap opened but is not showing.";
            /// <summary>
            /// Four arguments: biome, node, fallback and speech.
            /// </summary>
            public const string FormatOpenedDetail = "Minimap opened, biome: {0}, node: {1}, fallback: {2}, speech: {3}";
            public const string NodeFormatMissing = "Minimap node without a minimap.";
            public const string NodeFormatNotShowing = "Minimap node but the minimap is not showing.";
            public const string NodeFormatUnchanged = "Minimap node unchanged.";
            public const string NodeFormatNoTokens = "Minimap node has no name.";
            public const string NodeFormatNoSpeech = "Minimap node speech is empty.";
            /// <summary>
            /// Three arguments: node, fallback and speech.
            /// </summary>
            public const string NodeFormatAnnounce = "Minimap node: {0}, fallback: {1}, speech: {2}";
            public const string MarkerIconUnavailable = "Minimap has no current node icon.";
            public const string IconMissingNodeKeyFallback = "Minimap node has no tooltip key; the biome label is used.";
            public const string LocKeyResolveFailed = "Minimap node key did not resolve: ";
            public const string NoMinimapNameAvailable = "No minimap name for key: ";
            public const string SeparatorKeyMissing = "Minimap name separator key did not resolve.";
            public const string BossUnavailable = "Minimap boss is unavailable.";
            public const string LocalizationUnavailable = "Game localization unavailable for key: ";
            public const string FieldMissing = "Minimap field not found: ";
            /// <summary>
            /// ObjectMissing and ReadPrefix wrap a field name: "Minimap field " + m_biomeLabel +
            /// ReadPrefix reads "Minimap field m_biomeLabel has no object to read from".
            /// </summary>
            public const string ObjectMissing = "Minimap field ";
            public const string ReadPrefix = " has no object to read from.";
            /// <summary>
            /// Ends in a space so the field name follows, then ReadTypeSeparator puts ": " before
            /// the type text.
            /// </summary>
            public const string UnexpectedValueType = "Unexpected value type in minimap field ";
            public const string ReadTypeSeparator = ": ";
            /// <summary>
            /// The details follow ReadFailed; ReadExceptionSeparator puts ", " and
            /// ReadMessageSeparator ": " between the later parts, so the two are not
            /// interchangeable.
            /// </summary>
            public const string ReadFailed = "Reading minimap field failed: ";
            public const string ReadExceptionSeparator = ", ";
            public const string ReadMessageSeparator = ": ";
        }

        /// <summary>
        /// Log lines of VehicleDriveGuard; the two reasons follow LockFailurePrefix.
        /// </summary>
        internal static class VehicleDrivingAccessibility
        {
            /// <summary>
            /// LockApplied and LockReleased are whole sentences; a failure line is
            /// LockFailurePrefix plus one reason, for example "Driving could not be locked: vehicle
            /// control missing".
            /// </summary>
            public const string LockApplied = "Driving locked while the minimap is open.";
            public const string LockReleased = "Driving lock released.";
            public const string LockFailurePrefix = "Driving could not be locked: ";
            public const string LockMapManagerUnavailable = "map manager unavailable";
            public const string LockVehicleControlMissing = "vehicle control missing";
        }
    }
}

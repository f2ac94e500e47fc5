/*
 * Groups the mod screen's log fragments, its missing-resource warnings and the game localization
 * keys of the mod profile labels into three static classes of string constants; nothing here runs
 * or holds state.
 */
namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Parts of ModScreenAccessibility's focus and announcement log lines.
    /// </summary>
    internal static class ModScreenAutoFocusLogging
    {
        public const string ModSelectionAnnouncementPrefix = "Mod screen focus moved";
        /// <summary>
        /// With ModSelectionAnnouncementPrefix it reads, for example, "Mod screen focus moved:
        /// Name".
        /// </summary>
        public const string ModAnnouncementSeparator = ": ";
        public const string EmptyAnnouncementLabelPrefix = "Mod screen announcement was empty";
        public const string ComposedAnnouncementPrefix = "Mod screen announcement";
        public const string AnnouncementLabelSeparator = ", context: ";
        /// <summary>
        /// Opens a quote that ComposedAnnouncementSuffix closes, for example "Mod screen
        /// announcement, context: X, text: 'Y'".
        /// </summary>
        public const string ComposedAnnouncementValueSeparator = ", text: '";
        public const string ComposedAnnouncementSuffix = "'";
        public const string NullTransformPath = "(none)";
        public const string TransformPathSeparator = "/";
    }

    /// <summary>
    /// ModScreenAccessibility's warnings about missing resources.
    /// </summary>
    internal static class ResourceLoggingStrings
    {
        public const string ModAutoFocusMissingEventSystem = "Mod screen auto focus: no event system.";
        public const string ModDeleteFallbackMissingEventSystem = "Mod profile deleted: no event system to move focus.";
        public const string ModDeleteFallbackUnavailable = "Mod profile deleted: no focus target left.";
        /// <summary>
        /// Ends in a colon and space so a key follows it, as in "Game localization unavailable for
        /// key: mod_profile".
        /// </summary>
        public const string ModDeleteMessageLocalizationUnavailablePrefix = "Game localization unavailable for key: ";
    }

    internal static class AccessibilityTextConstants
    {
        /// <summary>
        /// Keys of the game's own localization for the mod profile labels.
        /// </summary>
        internal static class Mods
        {
            /// <summary>
            /// These values are the game's own keys, so they must match its localization entries
            /// exactly.
            /// </summary>
            public const string LabelModProfile = "mod_profile";
            public const string LabelModProfileCopy = "mod_profile_copy";
            public const string LabelModProfileEditButton = "mod_profile_edit";
            public const string LabelModProfileSelectCheckbox = "mod_profile_select";
            public const string LabelProfileName = "profile_name";
        }
    }
}

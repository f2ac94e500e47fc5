/*
 * Names the keys of the mod management screens. Every value equals its constant name, so each
 * table entry must use that exact name: Loc's table is a Dictionary built by Json.NET with the
 * default case-sensitive comparer. A key with no entry comes back from Loc.Str unchanged, for
 * example "ModToggleOnVanilla".
 */
namespace Dd2Accessibility.Localization
{
    public static partial class Loc
    {
        /// <summary>
        /// Keys of the mod screens: texts in this table, keys of the game's own localization read
        /// through its Localization (ModOptionsVanilla, ModProfilesVanilla, the enable-all and
        /// disable-all button keys), and context keys written to the log with each announcement.
        /// </summary>
        public static class Mods
        {
            /// <summary>
            /// A key missing from the table, passed to Loc.Get with arguments, formats the bare
            /// key. The key has no placeholders, so the arguments are lost without an error.
            /// </summary>
            public const string ModAutoFocusMissingVanilla = "ModAutoFocusMissingVanilla";
            /// <summary>
            /// This is a separate key from ModAutoFocusMissingVanilla and needs its own table
            /// entry; having only one of the two resolves only that one.
            /// </summary>
            public const string ModAutoFocusMissingVanillaFollowUp = "ModAutoFocusMissingVanillaFollowUp";
            public const string ModDeleteCanceledVanilla = "ModDeleteCanceledVanilla";
            public const string ModDeleteFallbackMissingVanilla = "ModDeleteFallbackMissingVanilla";
            public const string ModDeleteFallbackUnavailableVanilla = "ModDeleteFallbackUnavailableVanilla";
            public const string ModDeleteListLastProfileVanilla = "ModDeleteListLastProfileVanilla";
            public const string ModDeletedProfileAnnouncementVanilla = "ModDeletedProfileAnnouncementVanilla";
            public const string ModDeletedProfileReselectVanilla = "ModDeletedProfileReselectVanilla";
            public const string ModDisableAllButtonVanilla = "ModDisableAllButtonVanilla";
            public const string ModDisableAllVanilla = "ModDisableAllVanilla";
            public const string ModEditNameInputOpenedVanilla = "ModEditNameInputOpenedVanilla";
            public const string ModEditNameVanilla = "ModEditNameVanilla";
            public const string ModEnableAllButtonVanilla = "ModEnableAllButtonVanilla";
            public const string ModEnableAllVanilla = "ModEnableAllVanilla";
            public const string ModEnabledAllVanilla = "ModEnabledAllVanilla";
            public const string ModExpandedDescriptionVanilla = "ModExpandedDescriptionVanilla";
            public const string ModNameVanilla = "ModNameVanilla";
            public const string ModOptionsVanilla = "ModOptionsVanilla";
            public const string ModPlaceholderVanilla = "ModPlaceholderVanilla";
            public const string ModProfileDeletedVanilla = "ModProfileDeletedVanilla";
            public const string ModProfileNameChangedVanilla = "ModProfileNameChangedVanilla";
            public const string ModProfileNameKeptVanilla = "ModProfileNameKeptVanilla";
            public const string ModProfileRenamedVanilla = "ModProfileRenamedVanilla";
            public const string ModProfileToggleAriaVanilla = "ModProfileToggleAriaVanilla";
            public const string ModProfilesVanilla = "ModProfilesVanilla";
            public const string ModScreenClosesVanilla = "ModScreenClosesVanilla";
            public const string ModScreenComposedVanilla = "ModScreenComposedVanilla";
            public const string ModScreenHasFocusVanilla = "ModScreenHasFocusVanilla";
            public const string ModSelectionCountVanilla = "ModSelectionCountVanilla";
            public const string ModToggleChangedVanilla = "ModToggleChangedVanilla";
            /// <summary>
            /// The on and off keys resolve independently, so a table with only one of them resolves
            /// that state and returns the other as its raw key.
            /// </summary>
            public const string ModToggleOffVanilla = "ModToggleOffVanilla";
            public const string ModToggleOnVanilla = "ModToggleOnVanilla";
        }
    }
}

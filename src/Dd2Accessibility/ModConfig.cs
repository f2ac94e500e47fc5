/*
 * Holds the plugin's BepInEx settings. Initialize removes obsolete keys, then binds the speech
 * history size and the hotkey strings. The public properties read those entries on every access
 * and pass them through normalizers, so edits to the stored values show up on the next read.
 * Initialize must run before any entry-backed property is read, because the entries stay null
 * until bound. Debug mode is not a config entry: it starts false and changes only through
 * SetDebugMode.
 */
using System;
using App.Text;
using BepInEx.Configuration;

namespace Dd2Accessibility
{
    public static class ModConfig
    {
        private const bool DefaultDebugMode = false;

        /// <summary>
        /// Reset to DefaultDebugMode on every Initialize, so a SetDebugMode call made before
        /// Initialize is lost.
        /// </summary>
        private static bool _debugMode;

        /// <summary>
        /// Bound in Initialize and read only through the properties below, which apply the
        /// normalizers on each read.
        /// </summary>
        private static ConfigEntry<int> _speechHistoryMaxEntries;
        private static ConfigEntry<string> _speechHistoryPreviousBinding;
        private static ConfigEntry<string> _speechHistoryNextBinding;
        private static ConfigEntry<string> _combatCurrentActorStatusBinding;
        private static ConfigEntry<string> _combatNextActorBinding;
        private static ConfigEntry<string> _combatActorMarkerSummaryBinding;
        private static ConfigEntry<string> _combatSkillDetailPreviousBinding;
        private static ConfigEntry<string> _combatSkillDetailNextBinding;
        private static ConfigEntry<string> _characterSheetPreviousTabBinding;
        private static ConfigEntry<string> _characterSheetNextTabBinding;
        private static ConfigEntry<string> _characterSheetMoreInfoBinding;
        private static ConfigEntry<string> _innInventoryPreviousFilterBinding;
        private static ConfigEntry<string> _innInventoryNextFilterBinding;
        private static ConfigEntry<string> _innSubScreenPreviousBinding;
        private static ConfigEntry<string> _innSubScreenNextBinding;
        private static ConfigEntry<string> _innGamepadXBinding;
        private static ConfigEntry<string> _currentContextHelpBinding;

        public static bool IsProductionRelease => true;

        public static bool DebugMode => _debugMode;
        /// <summary>
        /// Page text snapshot logging follows debug mode directly and has no setting of its own.
        /// </summary>
        public static bool LogPageTextSnapshots => DebugMode;

        /// <summary>
        /// Clamped on every read. For example, a stored 5 reads as 10, 800 reads as 500, and 250
        /// stays 250.
        /// </summary>
        public static int SpeechHistoryMaxEntries => NormalizeSpeechHistoryMaxEntries(_speechHistoryMaxEntries.Value);

        /// <summary>
        /// Each binding passes through NormalizeKeyBinding with its own default as the fallback.
        /// Blank text gives the default, a value containing a plus sign is kept, and a single key
        /// such as F2 becomes Shift+F2.
        /// </summary>
        public static string SpeechHistoryPreviousBinding =>
            NormalizeKeyBinding(_speechHistoryPreviousBinding.Value, "Shift+F2");

        public static string SpeechHistoryNextBinding =>
            NormalizeKeyBinding(_speechHistoryNextBinding.Value, "Shift+F1");

        public static string CombatCurrentActorStatusBinding =>
            NormalizeKeyBinding(_combatCurrentActorStatusBinding.Value, "Ctrl+Shift+S");

        public static string CombatNextActorBinding =>
            NormalizeKeyBinding(_combatNextActorBinding.Value, "Ctrl+Shift+N");

        public static string CombatActorMarkerSummaryBinding =>
            NormalizeKeyBinding(_combatActorMarkerSummaryBinding.Value, "Ctrl+Shift+M");

        public static string CombatSkillDetailPreviousBinding =>
            NormalizeKeyBinding(_combatSkillDetailPreviousBinding.Value, "Ctrl+Shift+Z");

        public static string CombatSkillDetailNextBinding =>
            NormalizeKeyBinding(_combatSkillDetailNextBinding.Value, "Ctrl+Shift+X");

        public static string CharacterSheetPreviousTabBinding =>
            NormalizeKeyBinding(_characterSheetPreviousTabBinding.Value, "Ctrl+Shift+Home");

        public static string CharacterSheetNextTabBinding =>
            NormalizeKeyBinding(_characterSheetNextTabBinding.Value, "Ctrl+Shift+End");

        public static string CharacterSheetMoreInfoBinding =>
            NormalizeKeyBinding(_characterSheetMoreInfoBinding.Value, "Ctrl+Shift+I");

        /// <summary>
        /// The defaults match the character-sheet tab bindings. This class does not compare
        /// bindings with each other.
        /// </summary>
        public static string InnInventoryPreviousFilterBinding =>
            NormalizeKeyBinding(_innInventoryPreviousFilterBinding.Value, "Ctrl+Shift+Home");

        public static string InnInventoryNextFilterBinding =>
            NormalizeKeyBinding(_innInventoryNextFilterBinding.Value, "Ctrl+Shift+End");

        public static string InnSubScreenPreviousBinding =>
            NormalizeKeyBinding(_innSubScreenPreviousBinding.Value, "Ctrl+Shift+Page Down");

        public static string InnSubScreenNextBinding =>
            NormalizeKeyBinding(_innSubScreenNextBinding.Value, "Ctrl+Shift+Page Up");

        public static string InnGamepadXBinding =>
            NormalizeKeyBinding(_innGamepadXBinding.Value, "Ctrl+Shift+G");

        public static string CurrentContextHelpBinding =>
            NormalizeKeyBinding(_currentContextHelpBinding.Value, "Ctrl+Shift+H");

        /// <summary>
        /// Fixed: it is neither configurable nor normalized.
        /// </summary>
        public static string DebugScenarioSelectorBinding => "Ctrl+F6";

        /// <summary>
        /// Debug mode is reset, and obsolete keys are removed and saved, before anything is bound,
        /// so the removal never touches the entries bound afterwards. Bind returns the value
        /// already in the file when one exists; otherwise it uses the given default.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            _debugMode = DefaultDebugMode;
            RemoveObsoleteEntries(config);

            // The section name comes from StringTable, while every other entry here uses the
            // literal General.
            _speechHistoryMaxEntries = config.Bind(
                StringTable.CachedText33(),
                "SpeechHistoryMaxEntries",
                100,
                "Maximum number of recent real-time speech history entries to keep. Accepted range: 10 to 500.");
            // The upgrade from F2 to Shift+F2 described here is done by NormalizeKeyBinding when
            // the value is read. The stored value is not rewritten.
            _speechHistoryPreviousBinding = config.Bind(
                "General",
                "SpeechHistoryPreviousBinding",
                "Shift+F2",
                "Key binding for previous speech history entry. Plain F2 or F2-only values are upgraded to Shift+F2.");
            _speechHistoryNextBinding = config.Bind(
                "General",
                "SpeechHistoryNextBinding",
                "Shift+F1",
                "Key binding for next speech history entry. Plain F1 or F1-only values are upgraded to Shift+F1.");
            // When read, a bare S becomes Shift+S, Alt+S and Ctrl+Shift+S pass through unchanged,
            // and None becomes Shift+None because it contains no plus sign.
            _combatCurrentActorStatusBinding = config.Bind(
                "General",
                "CombatCurrentActorStatusBinding",
                "Ctrl+Shift+S",
                "Key binding for the current combat actor's status. Accepted values: S, Alt+S, Ctrl+Shift+S, or None.");
            _combatNextActorBinding = config.Bind(
                "General",
                "CombatNextActorBinding",
                "Ctrl+Shift+N",
                "Key binding for announcing the next acting combat actor.");
            _combatActorMarkerSummaryBinding = config.Bind(
                "General",
                "CombatActorMarkerSummaryBinding",
                "Ctrl+Shift+M",
                "Key binding for announcing combat actor markers and effect summaries.");
            _combatSkillDetailPreviousBinding = config.Bind(
                "General",
                "CombatSkillDetailPreviousBinding",
                "Ctrl+Shift+Z",
                "Key binding for browsing previous combat skill description details.");
            _combatSkillDetailNextBinding = config.Bind(
                "General",
                "CombatSkillDetailNextBinding",
                "Ctrl+Shift+X",
                "Key binding for browsing next combat skill description details.");
            _characterSheetPreviousTabBinding = config.Bind(
                "General",
                "CharacterSheetPreviousTabBinding",
                "Ctrl+Shift+Home",
                "Key binding for switching to the previous character-sheet or skill-slots tab.");
            _characterSheetNextTabBinding = config.Bind(
                "General",
                "CharacterSheetNextTabBinding",
                "Ctrl+Shift+End",
                "Key binding for switching to the next character-sheet or skill-slots tab.");
            _characterSheetMoreInfoBinding = config.Bind(
                "General",
                "CharacterSheetMoreInfoBinding",
                "Ctrl+Shift+I",
                "Key binding for opening the selected character-sheet more-info popup from keyboard.");
            _innInventoryPreviousFilterBinding = config.Bind(
                "General",
                "InnInventoryPreviousFilterBinding",
                "Ctrl+Shift+Home",
                "Key binding for switching to the previous inn inventory loot filter.");
            _innInventoryNextFilterBinding = config.Bind(
                "General",
                "InnInventoryNextFilterBinding",
                "Ctrl+Shift+End",
                "Key binding for switching to the next inn inventory loot filter.");
            _innSubScreenPreviousBinding = config.Bind(
                "General",
                "InnSubScreenPreviousBinding",
                "Ctrl+Shift+Page Down",
                "Key binding for switching to the previous open inn sub-screen tab.");
            _innSubScreenNextBinding = config.Bind(
                "General",
                "InnSubScreenNextBinding",
                "Ctrl+Shift+Page Up",
                "Key binding for switching to the next open inn sub-screen tab.");
            _innGamepadXBinding = config.Bind(
                "General",
                "InnGamepadXBinding",
                "Ctrl+Shift+G",
                "Key binding for repeating the currently focused inn action rail control through the game's active Gamepad X submit owners.");
            _currentContextHelpBinding = config.Bind(
                "General",
                "CurrentContextHelpBinding",
                "Ctrl+Shift+H",
                "Key binding for reading the current screen or selection help again. Press once for Easy Play and twice for Full Practice.");
        }

        /// <summary>
        /// Changes only the in-memory flag. Nothing is written to the config file, and the next
        /// Initialize resets it.
        /// </summary>
        public static void SetDebugMode(bool enabled)
        {
            _debugMode = enabled;
        }

        /// <summary>
        /// Each obsolete key is removed in turn, and the file is saved once afterwards so that all
        /// three are dropped from disk.
        /// </summary>
        private static void RemoveObsoleteEntries(ConfigFile config)
        {
            RemoveObsoleteEntry(config, "Debug", "LogButtonSnapshots", false);
            RemoveObsoleteEntry(config, "Debug", "LogAnimatorSnapshots", false);
            RemoveObsoleteEntry(config, "General", "DebugScenario", string.Empty);
            config.Save();
        }

        /// <summary>
        /// Binding first gives Remove a definition to match. defaultValue only fixes the entry's
        /// type, since the entry is removed right away.
        /// </summary>
        private static void RemoveObsoleteEntry<T>(
            ConfigFile config,
            string section,
            string key,
            T defaultValue)
        {
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, "Obsolete Dd2Accessibility setting.");
            config.Remove(entry.Definition);
        }

        /// <summary>
        /// Trims the value, and null, empty or whitespace input returns the fallback. A value
        /// containing a plus sign is returned as trimmed, so Ctrl+F1 stays Ctrl+F1. A single key
        /// gains a Shift prefix, so " F1 " becomes Shift+F1.
        /// </summary>
        private static string NormalizeKeyBinding(string value, string fallback)
        {
            string binding = value?.Trim();
            if (string.IsNullOrWhiteSpace(binding))
            {
                return fallback;
            }

            if (binding.StartsWith("Alt+") ||
                binding.Contains("+"))
            {
                return binding;
            }

            return "Shift+" + binding;
        }

        /// <summary>
        /// Clamps to the inclusive range 10 to 500, the range stated in the setting's description.
        /// </summary>
        private static int NormalizeSpeechHistoryMaxEntries(int value)
        {
            if (value < 10)
            {
                return 10;
            }

            if (value > 500)
            {
                return 500;
            }

            return value;
        }
    }
}

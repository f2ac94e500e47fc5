/*
 * Holds the English log texts of the confirmation dialog, bark and dialogue, battle info screen
 * and combat skill tooltip code as literal strings, not table keys. Entries with numbered
 * placeholders are composite format strings for string.Format. Entries that end in ": " or an open
 * parenthesis leave room for a value to be appended. Short lowercase words are labels or reasons
 * that fill other messages. Three entries are member names rather than messages and must keep
 * matching the game's code.
 */
namespace Dd2Accessibility.Localization
{
    public static partial class Loc
    {
        /// <summary>
        /// Log texts, prefixes and format strings of the dialog, bark, battle info and skill
        /// tooltip code. LOG_CONFIRM_BUTTON, LOG_DECLINE_BUTTON and LOG_HANDLE_BUTTON_INPUT are
        /// also the member names ConfirmationDialogTracker reads from the game's dialog by
        /// reflection.
        /// </summary>
        public static class Log
        {
            public const string AP_SKIPPED_EMPTY = "Confirmation dialog announcement skipped: no text.";
            public const string AP_SKIPPED_NULL = "Confirmation dialog announcement skipped: no dialog.";
            /// <summary>
            /// Needs three arguments; with fewer, string.Format throws FormatException. For example
            /// ("open", true, false) gives "Confirmation dialog state not captured (open): open
            /// seen True, registered False.", since bools format as True and False.
            /// </summary>
            public const string CAPTURE_STATE_SKIPPED = "Confirmation dialog state not captured ({0}): open seen {1}, registered {2}.";
            public const string COMBAT_INPUT_GUARD_HANDLED = "Combat input handled by the accessibility keys.";
            public const string COMBAT_INPUT_GUARD_LABEL = "combat input guard";
            public const string COMBAT_SKILL_TOOLTIP_HIDDEN = "Skill tooltip hidden.";
            /// <summary>
            /// Actor and skill take {0} and {1} here and in the tooltip texts that follow.
            /// SPEECH_EMPTY and SPEECH_STALE are the exception: they put their reason in {0}, which
            /// moves actor and skill to {1} and {2}.
            /// </summary>
            public const string COMBAT_SKILL_TOOLTIP_SHOWN = "Skill tooltip shown: actor {0}, skill {1}: {2}";
            public const string COMBAT_SKILL_TOOLTIP_SHOW_EMPTY = "Skill tooltip has no readable lines: actor {0}, skill {1}.";
            public const string COMBAT_SKILL_TOOLTIP_SHOW_INVALID = "Skill tooltip ignored: actor {0}, skill {1}.";
            public const string COMBAT_SKILL_TOOLTIP_SPEECH = "Skill tooltip line for actor {0}, skill {1}: {2}";
            public const string COMBAT_SKILL_TOOLTIP_SPEECH_EMPTY = "Skill tooltip line empty ({0}): actor {1}, skill {2}.";
            public const string COMBAT_SKILL_TOOLTIP_SPEECH_STALE = "Skill tooltip no longer focused ({0}): actor {1}, skill {2}.";
            public const string DIALOGUE_BARK = "Bark from actor {0}: {1}";
            public const string DIALOGUE_BARK_SANITIZE_FAILED = "Bark from actor {0} ({1}) has no speaker or text.";
            public const string DIALOGUE_SCOPE_ENDED = "Dialogue scope ended, depth {0}.";
            public const string DIALOGUE_SCOPE_END_IGNORED = "Dialogue scope end ignored: no scope open.";
            public const string DIALOGUE_SCOPE_STARTED = "Dialogue scope started, depth {0}.";
            /// <summary>
            /// For example 2, 3 and "Light dims" gives "Torch changed from 2 to 3: Light dims".
            /// </summary>
            public const string DIALOGUE_TORCH = "Torch changed from {0} to {1}: {2}";
            /// <summary>
            /// Ends in ": " with no placeholder, so the detail is joined on rather than formatted
            /// in. FIELD_LOOKUP_FAILED, FIELD_NULL, GAMEPAD_CONFIRM_SKIPPED, INN_CANCEL_INVOKED and
            /// INN_INFO_SCREEN_MISSING have the same shape.
            /// </summary>
            public const string DIALOGUE_UNRESOLVED = "Dialogue not spoken: ";
            public const string DIALOG_CLOSED = "Confirmation dialog closed.";
            /// <summary>
            /// Takes six arguments, {0} to {5}; passing fewer makes string.Format throw instead of
            /// producing a line.
            /// </summary>
            public const string DIALOG_KEY_EVENT = "Confirmation dialog key {0} ({1}): option {2}, confirm active {3}, decline active {4}, selected {5}.";
            public const string DIALOG_REGISTERED = "dialog registered";
            public const string FIELD_LOOKUP_FAILED = "Confirmation dialog field not found: ";
            public const string FIELD_NULL = "Confirmation dialog field is empty: ";
            public const string GAMEPAD_CONFIRM_INVOKE_FAILED = "button input handler failed: {0}";
            public const string GAMEPAD_CONFIRM_SKIPPED = "Gamepad confirm not redirected: ";
            public const string HANDLE_BUTTON_INPUT_INVOKED = "Button input handler invoked: started {0}, performed {1}, canceled {2}.";
            public const string INN_CANCEL_INVOKED = "Battle info cancel sent: ";
            public const string INN_CANCEL_INVOKE_FAILED = "Battle info cancel failed ({0}): {1}";
            public const string INN_CANCEL_METHOD_UNAVAILABLE = "Battle info input handler not found.";
            /// <summary>
            /// PRESS and RELEASE are fill-in words; joined to INN_CANCEL_INVOKED they give "Battle
            /// info cancel sent: press".
            /// </summary>
            public const string INN_CANCEL_PRESS = "press";
            public const string INN_CANCEL_RELEASE = "release";
            public const string INN_CANCEL_REPLACED_INSTANCE = "screen replaced";
            public const string INN_CANCEL_SCREEN_DESTROYED = "screen destroyed";
            public const string INN_INFO_SCREEN_MISSING = "Battle info screen missing: ";
            public const string INN_INFO_SCREEN_TRACKED = "Battle info screen tracked.";
            public const string INN_INFO_SCREEN_TRACK_FAILED_NULL = "Battle info screen not tracked: no screen.";
            public const string INN_INFO_SCREEN_UNTRACKED = "Battle info screen untracked.";
            /// <summary>
            /// Changing one of these three values changes the member the reflection lookup asks
            /// for, so each must stay equal to the game's field or method name.
            /// </summary>
            public const string LOG_CONFIRM_BUTTON = "m_confirmButton";
            public const string LOG_DECLINE_BUTTON = "m_declineButton";
            public const string LOG_HANDLE_BUTTON_INPUT = "HandleButtonInput";
            public const string LOG_MT_HANDLE_BUTTON_INPUT_MISSING = "button input handler not found";
            /// <summary>
            /// The prefix and the tail make one message around a value: "Confirmation dialog focus
            /// not moved (" + "confirm" + "): no event system.".
            /// </summary>
            public const string MOVE_ABORTED_NO_EVENT_SYSTEM = "Confirmation dialog focus not moved (";
            public const string MOVE_ABORTED_NO_EVENT_SYSTEM_TAIL = "): no event system.";
            /// <summary>
            /// {1} names the button, so ("down", "decline") gives "Confirmation dialog focus not
            /// moved (down): decline button unavailable.".
            /// </summary>
            public const string MOVE_ABORTED_TARGET_UNAVAILABLE = "Confirmation dialog focus not moved ({0}): {1} button unavailable.";
            public const string MOVE_SETTING_SELECTED = "Confirmation dialog focus on {0} ({1}): {2}.";
            public const string NULL_VALUE = "null";
            public const string OPEN_SKIPPED_NULL = "Confirmation dialog open skipped: no dialog.";
            public const string PERFORMED = "performed";
            /// <summary>
            /// Begins with ", " so it can follow another message directly, without a separator of
            /// its own.
            /// </summary>
            public const string REASON_PREFIX = ", reason: ";
            public const string STARTED = "started";
            public const string TRACK_SKIPPED_NO_EVENT_SYSTEM = "Confirmation dialog not tracked: no event system.";
            public const string TRACK_SKIPPED_NULL = "Confirmation dialog not tracked: no dialog.";
        }
    }
}

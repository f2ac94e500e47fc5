/*
 * Nested string constants. Most are keys whose value equals the constant's own name, so the name
 * written in code and the key looked up cannot drift apart. The last four break that rule and hold
 * literal sentence-ending text. Being const, every value is copied into the code that reads it at
 * compile time.
 */
namespace Dd2Accessibility.Localization
{
    public static partial class Loc
    {
        /// <summary>
        /// Localization keys (each value is the key, its text is in the table), game input names,
        /// and the sentence endings that ConfirmationDialogSpeechContent uses as literal text.
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// DIALOG_APPEARED is spelt DIALOG, while the others here use DIALOGUE. The value
            /// repeats the spelling, so any lookup must match it exactly.
            /// </summary>
            public const string DIALOGUE_LINE = "DIALOGUE_LINE";
            public const string DIALOGUE_SOURCE_EXPEDITION = "DIALOGUE_SOURCE_EXPEDITION";
            public const string DIALOGUE_TORCH_GAINED = "DIALOGUE_TORCH_GAINED";
            public const string DIALOGUE_TORCH_LOST = "DIALOGUE_TORCH_LOST";
            public const string DIALOGUE_UNRESOLVED = "DIALOGUE_UNRESOLVED";
            public const string DIALOG_APPEARED = "DIALOG_APPEARED";
            public const string GAMEPAD_CONFIRM_NAVIGATION_FAILED = "GAMEPAD_CONFIRM_NAVIGATION_FAILED";
            /// <summary>Action name handed to the battle info screen's input handler.</summary>
            public const string INN_INFO_SCREEN_ACTION = "INN_INFO_SCREEN_ACTION";
            /// <summary>Button name handed to the battle info screen's input handler.</summary>
            public const string INN_INFO_SCREEN_BUTTON = "INN_INFO_SCREEN_BUTTON";
            /// <summary>
            /// Unlike the action and button names above, this is a plain text key.
            /// </summary>
            public const string INN_INFO_SCREEN_UPDATE_FAILED = "INN_INFO_SCREEN_UPDATE_FAILED";
            /// <summary>
            /// The SKILL_TOOLTIP keys are kept together in alphabetical order, and each value keeps
            /// the key-equals-name rule.
            /// </summary>
            public const string SKILL_TOOLTIP_BENEFITS_SPEECH = "SKILL_TOOLTIP_BENEFITS_SPEECH";
            public const string SKILL_TOOLTIP_DETAILS_SPEECH = "SKILL_TOOLTIP_DETAILS_SPEECH";
            public const string SKILL_TOOLTIP_DETAIL_FALLBACK = "SKILL_TOOLTIP_DETAIL_FALLBACK";
            public const string SKILL_TOOLTIP_DETAIL_SEPARATOR = "SKILL_TOOLTIP_DETAIL_SEPARATOR";
            public const string SKILL_TOOLTIP_FALLBACK = "SKILL_TOOLTIP_FALLBACK";
            public const string SKILL_TOOLTIP_FOCUS_SPEECH = "SKILL_TOOLTIP_FOCUS_SPEECH";
            public const string SKILL_TOOLTIP_FOCUS_VALUE_SLOT_SPEECH = "SKILL_TOOLTIP_FOCUS_VALUE_SLOT_SPEECH";
            public const string SKILL_TOOLTIP_FOCUS_VALUE_SPEECH = "SKILL_TOOLTIP_FOCUS_VALUE_SPEECH";
            public const string SKILL_TOOLTIP_NAME_SPEECH = "SKILL_TOOLTIP_NAME_SPEECH";
            public const string SKILL_TOOLTIP_NAME_UNAVAILABLE = "SKILL_TOOLTIP_NAME_UNAVAILABLE";
            public const string SKILL_TOOLTIP_PROPERTY_FALLBACK = "SKILL_TOOLTIP_PROPERTY_FALLBACK";
            public const string SKILL_TOOLTIP_PROP_SPEECH = "SKILL_TOOLTIP_PROP_SPEECH";
            public const string SKILL_TOOLTIP_PROP_VALUE_SLOT_SPEECH = "SKILL_TOOLTIP_PROP_VALUE_SLOT_SPEECH";
            public const string SKILL_TOOLTIP_PROP_VALUE_SPEECH = "SKILL_TOOLTIP_PROP_VALUE_SPEECH";
            public const string SKILL_TOOLTIP_SKILL_SPEECH = "SKILL_TOOLTIP_SKILL_SPEECH";
            public const string SKILL_TOOLTIP_SPEECH = "SKILL_TOOLTIP_SPEECH";
            public const string SKILL_TOOLTIP_TRIPLE_SPEECH = "SKILL_TOOLTIP_TRIPLE_SPEECH";
            /// <summary>
            /// SPEECH_UNAVAILABLE and the two UI_DIALOG action keys below follow the same
            /// key-equals-name rule.
            /// </summary>
            public const string SPEECH_UNAVAILABLE = "SPEECH_UNAVAILABLE";
            public const string UI_DIALOG_CONFIRM_ACTION = "UI_DIALOG_CONFIRM_ACTION";
            public const string UI_DIALOG_DECLINE_ACTION = "UI_DIALOG_DECLINE_ACTION";
            /// <summary>
            /// These four values are text, not keys. ". " is a Latin full stop plus a space. The JP
            /// and CJK forms differ only in the space after the ideographic full stop: an ASCII
            /// space versus U+3000, the ideographic space. The fullwidth form "．" has no trailing
            /// space.
            /// </summary>
            public const string UI_INLINE_SENTENCE_END_SPACE = ". ";
            public const string UI_INLINE_SENTENCE_END_JP_SPACE = "。 ";
            public const string UI_INLINE_SENTENCE_END_CJK_SPACE = "。\u3000";
            public const string UI_INLINE_SENTENCE_END_FULLWIDTH = "．";
        }
    }
}

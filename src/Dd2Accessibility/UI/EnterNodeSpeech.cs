/*
 * Turns raw button text into the spoken announcement. The text is sanitized, and two known forms
 * are replaced by a localized substitute. A blank result gives an empty string, and anything else
 * is wrapped in a localized label.
 */
using System;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class EnterNodeSpeech
    {
        public static string FormatOpen(string nativeButtonText)
        {
            string text = TextSanitizer.ForLog(nativeButtonText);

            string normalized = text;
            if (string.Equals(normalized, Loc.Str("aff.enter.button_query"), StringComparison.Ordinal) ||
                string.Equals(normalized, Loc.Str("aff.enter.button_english"), StringComparison.Ordinal))
            {
                normalized = Loc.Get(Loc.Str("aff.enter.button_drop"));
            }

            if (string.IsNullOrWhiteSpace(normalized))
            {
                return string.Empty;
            }

            return Loc.Get(Loc.Str("aff.enter.label"), normalized);
        }
    }
}

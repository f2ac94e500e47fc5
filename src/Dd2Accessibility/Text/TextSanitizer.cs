using System;
using System.Text.RegularExpressions;

namespace Dd2Accessibility.Text
{
    /// <summary>
    /// Makes game text safe to speak and to log: rich-text tags and line breaks are taken out,
    /// runs of whitespace become one space, and the result is trimmed.
    /// </summary>
    public static class TextSanitizer
    {
        private static readonly Regex LineBreakTag = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");
        private static readonly Regex Whitespace = new Regex(@"\s+");
        private static readonly Regex FormatPlaceholder = new Regex(@"\{\d+(,[^{}]*)?(:[^{}]*)?\}");

        /// <summary>
        /// Null gives an empty string. For example "&lt;b&gt;Stun&lt;/b&gt;\n  chance" gives
        /// "Stun chance".
        /// </summary>
        public static string ForLog(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            string plain = RichTextTag.Replace(LineBreakTag.Replace(text, " "), string.Empty);
            return Whitespace.Replace(plain, " ").Trim();
        }

        /// <summary>
        /// The sanitized text when it has anything visible left; otherwise the fallback, unchanged.
        /// </summary>
        public static string ForLogPreferVisibleText(string text, string fallback)
        {
            string visible = ForLog(text);
            return string.IsNullOrWhiteSpace(visible) ? fallback : visible;
        }

        /// <summary>
        /// Fills the format placeholders ({0}, {1}, ...) of the text with the values in order and
        /// sanitizes the result. False, with an empty result, when the text asks for more values
        /// than there are or is not a valid format.
        /// </summary>
        public static bool TryFillPlaceholders(string format, string[] values, out string text)
        {
            try
            {
                text = ForLog(string.Format(format, (object[])values));
                return true;
            }
            catch (FormatException)
            {
                text = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// True when the text still holds an unfilled format placeholder such as {0}.
        /// </summary>
        public static bool HasPlaceholder(string text)
        {
            return FormatPlaceholder.IsMatch(text);
        }
    }
}

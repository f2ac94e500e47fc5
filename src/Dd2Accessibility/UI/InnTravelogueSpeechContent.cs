using System;
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Pure formatting policy for the Inn Travelogue. Runtime code supplies already-visible,
    /// supported text; this type deliberately declines dictionary lookup, focus, and speech.
    /// </summary>
    public static class InnTravelogueSpeechContent
    {
        /// <summary>Localized/data-owned row-control identities that are never speech copy.</summary>
        private static readonly HashSet<string> RowControlLabels = new(StringComparer.OrdinalIgnoreCase)
        {
            StringTable.Xi(),
            StringTable.XJ(),
            StringTable.XL()
        };

        /// <summary>
        /// Returns empty for null input. Blank parts and row-control labels are dropped, and exact
        /// duplicates keep only their first position.
        /// </summary>
        public static string Build(IEnumerable<string> visibleTexts)
        {
            if (visibleTexts == null)
                return string.Empty;

            List<string> parts = new();
            HashSet<string> seen = new(StringComparer.Ordinal);

            foreach (string text in visibleTexts)
            {
                // Comparisons use the sanitized text, so two labels differing only in what ForLog
                // removes count as the same.
                string sanitized = TextSanitizer.ForLog(text);

                if (string.IsNullOrWhiteSpace(sanitized) || IsRowControlLabel(sanitized))
                    continue;

                // The title, intro, conclusion, bonus, and quirk content can appear in
                // multiple hierarchy levels. Identical complete copies would only be noise.
                if (seen.Add(sanitized))
                    parts.Add(sanitized);
            }

            return Join(parts);
        }

        public static string BuildUnrevealedQuirk(string bodyText, string revealPrompt)
            => Build(new[] { bodyText, revealPrompt });

        public static string BuildRevealedQuirk(string gainedLabel, string quirkLabel, string sourceLabel)
            => Build(new[] { gainedLabel, quirkLabel, sourceLabel });

        private static bool IsRowControlLabel(string part)
            => RowControlLabels.Contains(part);

        /// <summary>
        /// Parts are concatenated; a separator is added only after a part that does not already end
        /// a sentence. Two parts "Gold" and "Won." become "Gold", separator, "Won.".
        /// </summary>
        private static string Join(IReadOnlyList<string> parts)
        {
            if (parts == null || parts.Count == 0)
                return string.Empty;

            string result = parts[0];

            for (int i = 1; i < parts.Count; i++)
            {
                if (!EndsSentence(result))
                    result += StringTable.jB();

                result += parts[i];
            }

            return result;
        }

        /// <summary>
        /// Counts ASCII and full-width sentence marks, semicolons and colons as endings, so no
        /// separator follows them.
        /// </summary>
        private static bool EndsSentence(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            char ending = text[text.Length - 1];

            return ending == '.' || ending == '!' || ending == '?'
                || ending == '。' || ending == '！' || ending == '？'
                || ending == ';' || ending == '；' || ending == ':' || ending == '：';
        }
    }
}

/*
 * Joins texts for speech after sanitizing each one. Blanks are dropped, and only the first
 * occurrence of each distinct sanitized text is kept, in input order. A null input gives empty.
 */
namespace AccessibilityAnnouncements
{
    internal static class TextListJoiner
    {
        public static string JoinDistinct(System.Collections.Generic.IEnumerable<string> texts)
        {
            if (texts == null)
            {
                return string.Empty;
            }

            var unique = new System.Collections.Generic.List<string>();
            var seen = new System.Collections.Generic.HashSet<string>();
            foreach (var text in texts)
            {
                var sanitized = Dd2Accessibility.Text.TextSanitizer.ForLog(text);
                // Duplicates are compared after sanitizing, so inputs that sanitize to the same
                // text count as one.
                if (string.IsNullOrWhiteSpace(sanitized) || seen.Contains(sanitized))
                {
                    continue;
                }

                seen.Add(sanitized);
                unique.Add(sanitized);
            }

            return string.Join(global::App.Text.StringTable.Text603(), unique);
        }

        public static string SanitizeText(string text)
        {
            return Dd2Accessibility.Text.TextSanitizer.ForLog(text);
        }
    }
}

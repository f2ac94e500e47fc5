/*
 * Turns a sequence of speech fragments into one string: each part is passed through
 * TextSanitizer.ForLog, blank and repeated parts are dropped, and the rest are joined in
 * first-seen order.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class KingdomMapCellSpeechContent
    {
        public static string Build(IEnumerable<string> parts, string separator)
        {
            if (parts == null)
            {
                return string.Empty;
            }

            // A null or empty separator falls back to a fixed cached separator. A null sequence
            // has already returned an empty string above.
            string joinSeparator = string.IsNullOrEmpty(separator) ? StringTable.CachedText184() : separator;
            List<string> uniqueParts = new List<string>();
            HashSet<string> seenParts = new HashSet<string>(StringComparer.Ordinal);
            foreach (string part in parts)
            {
                string sanitizedPart = TextSanitizer.ForLog(part);
                // Duplicates are judged on the sanitized text with ordinal, case-sensitive
                // comparison, so parts "Inn", " ", "Inn", "Siege" give "Inn" and "Siege" joined
                // once.
                if (!string.IsNullOrWhiteSpace(sanitizedPart) && seenParts.Add(sanitizedPart))
                {
                    uniqueParts.Add(sanitizedPart);
                }
            }

            return string.Join(joinSeparator, uniqueParts);
        }
    }
}

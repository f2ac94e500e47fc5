/*
 * Joins up to six text parts into one string, dropping blanks and exact repeats. Each value is
 * sanitized before both checks, the first occurrence keeps its position, and the comparison is
 * ordinal, so parts differing only in case are both kept.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Text;

namespace AccessibilityAnnouncements
{
    internal static class UniqueTextJoiner
    {
        internal static string JoinDistinctParts(string buttonName, string promptText, string actionLabel, string descriptionLabel, string selectedLabel, string selectedDescription)
        {
            var parts = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            AddDistinct(parts, seen, buttonName);
            AddDistinct(parts, seen, promptText);
            AddDistinct(parts, seen, actionLabel);
            AddDistinct(parts, seen, descriptionLabel);
            AddDistinct(parts, seen, selectedLabel);
            AddDistinct(parts, seen, selectedDescription);

            return string.Join(StringTable.CachedText133(), parts.ToArray());
        }

        private static void AddDistinct(List<string> parts, HashSet<string> seen, string value)
        {
            var clean = TextSanitizer.ForLog(value);

            if (string.IsNullOrWhiteSpace(clean))
            {
                return;
            }

            // HashSet.Add returns false for a value already seen, which drops the repeat.
            if (!seen.Add(clean))
            {
                return;
            }

            parts.Add(clean);
        }
    }
}

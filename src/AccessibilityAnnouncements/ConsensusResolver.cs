/*
 * Returns the single value that every row shares after cleaning, or an empty string when the rows
 * disagree. Each row is passed to the caller's cleaner once, in order. The first cleaned value
 * becomes the reference, and each later value must match it exactly, case included.
 */
using System;
using System.Collections.Generic;

namespace AccessibilityAnnouncements
{
    internal static class ConsensusResolver
    {
        internal static string ResolveCommonValue(
            IReadOnlyList<string> rows,
            Func<string, string> cleanRow)
        {
            if (rows == null || rows.Count == 0 || cleanRow == null)
            {
                return string.Empty;
            }

            string commonLabel = string.Empty;
            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                string cleaned = cleanRow(rows[rowIndex]);
                // One blank cleaned row empties the whole result. For example, rows cleaned to
                // "A", "", "A" give an empty string, not "A".
                if (string.IsNullOrWhiteSpace(cleaned))
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(commonLabel))
                {
                    commonLabel = cleaned;
                }
                else if (!string.Equals(
                    commonLabel,
                    cleaned,
                    StringComparison.Ordinal))
                {
                    return string.Empty;
                }
            }

            return commonLabel;
        }
    }
}

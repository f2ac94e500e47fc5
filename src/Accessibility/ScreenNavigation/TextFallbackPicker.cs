/*
 * Picks display text from arrays of candidate strings. It returns either the first non-blank entry
 * of a primary list, optionally the first non-blank entry of a fallback list, or the last
 * non-blank value that differs from an excluded one. Null arrays and all-blank arrays give an
 * empty string.
 */
using System;

namespace Accessibility.ScreenNavigation
{
    internal static class TextFallbackPicker
    {
        internal static string PickTextWithFallback(string[] primary, string[] fallback, bool useFallback)
        {
            string text = FirstNonBlank(primary);
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // When primary has nothing and useFallback is false, the fallback array is never read.
            if (useFallback)
            {
                return FirstNonBlank(fallback);
            }

            return string.Empty;
        }

        internal static string LastNonBlankExcluding(string[] values, string excluded)
        {
            if (values == null)
            {
                return string.Empty;
            }

            // Scans from the end. Example: A, B, X with X excluded returns B; a null excluded
            // string excludes nothing, so only blank values are skipped.
            for (int i = values.Length - 1; i >= 0; i--)
            {
                string value = values[i];
                if (!string.IsNullOrWhiteSpace(value) && !string.Equals(value, excluded, StringComparison.Ordinal))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        private static string FirstNonBlank(string[] values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                {
                    return values[i];
                }
            }

            return string.Empty;
        }
    }
}

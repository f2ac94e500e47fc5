/*
 * Builds one text string from a title, an optional subtitle and three flags, and returns it. Each
 * part becomes a cleaned line, and fixed localized lines are added for each flag that is set. The
 * lines are then joined with a localized separator, which falls back to a built-in value when the
 * lookup returns a particular text.
 */
using App.Text;
using Dd2Accessibility.Localization;
using System.Collections.Generic;

namespace AltarAccessibility
{
    internal static class AccessibleTextBuilder
    {
        /// <summary>
        /// Lines keep a fixed order: title, subtitle pair, collapsed pair, keyboard line,
        /// instructions line. A blank title or subtitle adds nothing, so the result can be empty.
        /// </summary>
        internal static string BuildHintText(string title, string subtitle, bool collapsed, bool keyboardNavigation, bool instructions)
        {
            List<string> lines = new List<string>();

            AddLine(lines, title);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                AddLine(lines, Loc.Get(StringTable.CachedText177()));
                AddLine(lines, subtitle);
            }

            if (collapsed)
            {
                AddLine(lines, Loc.Get(StringTable.CachedText178()));
                AddLine(lines, Loc.Get(StringTable.CachedText179()));
            }

            if (keyboardNavigation)
                AddLine(lines, Loc.Get(StringTable.CachedText180()));

            if (instructions)
                AddLine(lines, Loc.Get(StringTable.CachedText181()));

            // If the localized separator comes back equal to one table text, a different table
            // text is used instead.
            string separator = Loc.Get(StringTable.CachedText182());
            if (separator == StringTable.CachedText183())
                separator = StringTable.CachedText184();

            return string.Join(separator, lines.ToArray());
        }

        private static void AddLine(List<string> lines, string value)
        {
            string cleaned = Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(cleaned))
                return;
            // This skips a line only when it repeats the line directly before it. Equal lines that
            // are not next to each other are all kept.
            if (lines.Count > 0 && lines[lines.Count - 1] == cleaned)
                return;

            lines.Add(cleaned);
        }
    }
}

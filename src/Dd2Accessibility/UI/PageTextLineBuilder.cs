/*
 * Splits a sequence of texts into cleaned, non-blank lines for reading, and drops any line that
 * repeats the line just before it.
 */
using System;
using System.Collections.Generic;
using App.Text;

namespace Dd2Accessibility.UI
{
    public static class PageTextLineBuilder
    {
        public static string[] BuildLines(IEnumerable<string> texts)
        {
            List<string> lines = new List<string>();
            // previous carries across texts, so a line at the start of one text that matches the
            // last line of the text before it is dropped too; only adjacent repeats are removed.
            string previous = null;

            if (texts == null)
            {
                return lines.ToArray();
            }

            foreach (string text in texts)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                // Two table markers are replaced first; then each \r becomes \n, so a \r\n pair
                // leaves an empty part that is skipped when its sanitized form is blank.
                string[] parts = text.Replace(StringTable.je(), StringTable.CachedText84())
                    .Replace(StringTable.Hs(), StringTable.CachedText84())
                    .Replace('\r', '\n')
                    .Split('\n');
                for (int i = 0; i < parts.Length; i++)
                {
                    string line = Dd2Accessibility.Text.TextSanitizer.ForLog(parts[i]);
                    if (string.IsNullOrWhiteSpace(line) || line == previous)
                    {
                        continue;
                    }

                    lines.Add(line);
                    previous = line;
                }
            }

            return lines.ToArray();
        }
    }
}

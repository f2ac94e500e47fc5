/*
 * Turns credits lines into speech text in three ways: one numbered line, all lines joined into a
 * single string, or a series of length-bounded chunks. BuildChunks starts the first chunk with the
 * full-format heading and then hands each non-blank line to AppendLine. AppendLine carries the
 * open chunk through a ref parameter.
 */
using System.Collections.Generic;
using Dd2Accessibility.Localization;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Formats credits text for chunked speech output without changing the visible credits.
    /// </summary>
    public static class CreditsLineSpeech
    {
        public static string Build(string line, int position, int count)
        {
            if (string.IsNullOrWhiteSpace(line))
                return string.Empty;

            return Loc.Get(LocKeys.CreditsLineFormat, position, count, line);
        }

        public static string BuildFull(IReadOnlyList<string> lines)
        {
            if (lines == null || lines.Count == 0)
                return Loc.Get(LocKeys.CreditsNoLines);

            // Unlike BuildChunks, blank lines are not skipped here.
            return Loc.Get(LocKeys.CreditsFullFormat) + " " + string.Join(" ", lines);
        }

        public static string[] BuildChunks(IReadOnlyList<string> lines, int maxCharacters)
        {
            if (lines == null || lines.Count == 0)
                return new[] { Loc.Get(LocKeys.CreditsNoLines) };

            // Clamping to at least 1 lets the splitting loop in AppendLine advance; with 0,
            // Substring(0, 0) would never shorten the remaining text.
            int maxLength = maxCharacters < 1 ? 1 : maxCharacters;
            List<string> chunks = new List<string>();
            string current = Loc.Get(LocKeys.CreditsFullFormat);

            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                AppendLine(chunks, ref current, line, maxLength);
            }

            // Flushes the last open chunk, which BuildChunks never adds on its own inside the
            // loop.
            if (!string.IsNullOrEmpty(current))
                chunks.Add(current);

            return chunks.ToArray();
        }

        private static void AppendLine(List<string> chunks, ref string current, string line, int maxLength)
        {
            string separator = string.IsNullOrEmpty(current) ? string.Empty : " ";
            string candidate = current + separator + line;
            // Example with maxLength 10: current "Cast" plus line "Anna" gives "Cast Anna" (9
            // characters), which fits.
            if (candidate.Length <= maxLength)
            {
                current = candidate;
                return;
            }

            // When the line does not fit, the open chunk is closed first, so this line starts a
            // new chunk.
            if (!string.IsNullOrEmpty(current))
            {
                chunks.Add(current);
                current = string.Empty;
            }

            string remaining = line;
            // Example with maxLength 10 and a 25-character line: two 10-character chunks are added
            // and 5 characters stay open for later lines. Cuts fall at character positions, not at
            // word boundaries.
            while (remaining.Length > maxLength)
            {
                chunks.Add(remaining.Substring(0, maxLength));
                remaining = remaining.Substring(maxLength);
            }
            current = remaining;
        }
    }
}

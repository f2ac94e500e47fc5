/*
 * Splits credits texts into individual sanitized lines and lets a reader step through them one at
 * a time. Instances come only from FromTexts, which keeps the non-blank lines in input order. The
 * cursor starts on the first line and moves are clamped at both ends.
 */
using Dd2Accessibility.Text;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dd2Accessibility.UI
{
    public sealed class CreditsLineNavigator
    {
        private readonly List<string> _lines;
        private int _index;

        private CreditsLineNavigator(List<string> lines)
        {
            _lines = lines;
            _index = 0;
        }

        public int Count
        {
            get { return _lines.Count; }
        }

        /// <summary>
        /// AsReadOnly wraps the live list rather than copying it.
        /// </summary>
        public ReadOnlyCollection<string> Lines
        {
            get { return _lines.AsReadOnly(); }
        }

        /// <summary>
        /// One-based for display: 1 on the first line, Count on the last, and 0 when there are no
        /// lines.
        /// </summary>
        public int Position
        {
            get { return _lines.Count == 0 ? 0 : _index + 1; }
        }

        public string CurrentLine
        {
            get { return _lines.Count == 0 ? string.Empty : _lines[_index]; }
        }

        public static CreditsLineNavigator FromTexts(IEnumerable<string> texts)
        {
            var lines = new List<string>();
            if (texts == null)
            {
                return new CreditsLineNavigator(lines);
            }

            foreach (var text in texts)
            {
                AddSanitizedLines(lines, text);
            }

            return new CreditsLineNavigator(lines);
        }

        /// <summary>
        /// On the last line, MoveNext returns that line again instead of wrapping; on an empty
        /// list, both moves return an empty string.
        /// </summary>
        public string MoveNext()
        {
            if (_lines.Count == 0)
            {
                return string.Empty;
            }

            if (_index < _lines.Count - 1)
            {
                _index++;
            }

            return CurrentLine;
        }

        public string MovePrevious()
        {
            if (_lines.Count == 0)
            {
                return string.Empty;
            }

            if (_index > 0)
            {
                _index--;
            }

            return CurrentLine;
        }

        private static void AddSanitizedLines(List<string> lines, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            var normalized = text
                .Replace("\r\n", "\n")
                .Replace("\u2028", "\n")
                .Replace('\r', '\n');
            var parts = normalized.Split(new[] { '\n' });
            for (var i = 0; i < parts.Length; i++)
            {
                var sanitized = TextSanitizer.ForLog(parts[i]);
                // Pieces that sanitize to blank, including those from consecutive breaks, are
                // dropped.
                if (!string.IsNullOrWhiteSpace(sanitized))
                {
                    lines.Add(sanitized);
                }
            }
        }
    }
}

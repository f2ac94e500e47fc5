/*
 * Builds one spoken string from parts by sanitizing each part, comparing it with the last value
 * kept, and joining the survivors with a string-table separator. A null or empty argument list
 * returns an empty string.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Joins speech parts, skipping blank parts and parts that repeat the previous one.
    /// </summary>
    public static class CharacterSheetTargetSpeech
    {
        public static string Build(params string[] parts)
        {
            if (parts == null || parts.Length == 0) return string.Empty;

            var unique = new List<string>();
            string previous = string.Empty;
            foreach (string part in parts)
            {
                string value = TextSanitizer.ForLog(part);
                // Only adjacent repeats are dropped, and the comparison is ordinal. For example,
                // ("Name","Name","","Level","Name") yields Name, Level, Name.
                if (string.IsNullOrWhiteSpace(value) ||
                    string.Equals(value, previous, StringComparison.Ordinal)) continue;
                unique.Add(value);
                previous = value;
            }
            return string.Join(StringTable.Text603(), unique.ToArray());
        }
    }
}

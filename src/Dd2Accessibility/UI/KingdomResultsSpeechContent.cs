/*
 * Joins the kingdom results fields into one speech string. Each fragment (title, reason, map name,
 * difficulty, each score row, then instructions) is run through TextSanitizer.ForLog and dropped
 * if blank. A kept fragment gets the StringTable.jB() ending unless it already ends with one of
 * the six StringTable endings checked. The fragments are then concatenated in that order.
 */
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
	public static class KingdomResultsSpeechContent
	{
		public static string BuildSummary(string title, string reason, string mapName, string difficulty, IEnumerable<string> scoreRows, string instructions)
		{
			var fragments = new List<string>();
			addFragment(fragments, title);
			addFragment(fragments, reason);
			addFragment(fragments, mapName);
			addFragment(fragments, difficulty);
			// A null score list is allowed and just contributes no rows.
			if (scoreRows != null)
			{
				foreach (var row in scoreRows)
				{
					addFragment(fragments, row);
				}
			}

			addFragment(fragments, instructions);
			// No separator is inserted, so the ending that ensureSentenceEnd guarantees is the
			// only break between fragments.
			return string.Join(string.Empty, fragments.ToArray());
		}

		private static void addFragment(List<string> fragments, string value)
		{
			var sanitized = TextSanitizer.ForLog(value);
			if (!string.IsNullOrWhiteSpace(sanitized))
			{
				fragments.Add(ensureSentenceEnd(sanitized));
			}
		}

		private static string ensureSentenceEnd(string text)
		{
			if (text.EndsWith(StringTable.CachedText128()) || text.EndsWith(StringTable.jB()) || text.EndsWith(StringTable.jb()) ||
				text.EndsWith(StringTable.jC()) || text.EndsWith(StringTable.jc()) || text.EndsWith(StringTable.jD()))
			{
				return text;
			}

			return text + StringTable.jB();
		}
	}
}

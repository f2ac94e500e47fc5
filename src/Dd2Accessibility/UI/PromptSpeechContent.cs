/*
 * Builds spoken prompt text from the sanitized native prompt followed by the action label when one
 * is present. A blank prompt yields empty even if a label exists, and nothing is deduplicated, so
 * a label equal to the prompt is repeated.
 */
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI;

public static class PromptSpeechContent
{
    public static string Build(string nativeText, string actionLabel)
    {
        var prompt = TextSanitizer.ForLog(nativeText);

        if (string.IsNullOrWhiteSpace(prompt))
        {
            return string.Empty;
        }

        var parts = new List<string> { prompt };
        AddIfPresent(parts, actionLabel);

        return string.Join(StringTable.Text603(), parts.ToArray());
    }

    private static void AddIfPresent(List<string> parts, string value)
    {
        var clean = TextSanitizer.ForLog(value);

        // Checks only for empty, not whitespace, unlike the prompt check above.
        if (!string.IsNullOrEmpty(clean))
        {
            parts.Add(clean);
        }
    }
}

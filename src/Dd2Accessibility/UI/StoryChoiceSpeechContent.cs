/*
 * Builds the spoken text for one story choice button and for the story title. The actor name,
 * quirk and bark are each sanitized and kept only when non-empty. The preview value and label are
 * joined with a StringTable separator when both exist; otherwise whichever one exists is used. All
 * parts are then joined with another StringTable separator.
 */
using App.Text;
using Dd2Accessibility.Text;
using System.Collections.Generic;

namespace Dd2Accessibility.UI
{
    public static class StoryChoiceSpeechContent
    {
        public static string BuildChoice(string actorName, string quirkName, string barkText, string previewValue, string previewLabel)
        {
            List<string> parts = new List<string>();
            AddPart(parts, actorName);
            AddPart(parts, quirkName);
            AddPart(parts, barkText);

            string value = Sanitize(previewValue);
            string label = Sanitize(previewLabel);
            // When both are empty no preview part is added, so the choice still reads as its name,
            // quirk and bark.
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(label))
            {
                parts.Add(value + StringTable.CachedText133() + label);
            }
            else if (!string.IsNullOrEmpty(value))
            {
                parts.Add(value);
            }
            else if (!string.IsNullOrEmpty(label))
            {
                parts.Add(label);
            }

            return string.Join(StringTable.Text603(), parts.ToArray());
        }

        public static string BuildTitle(string title)
        {
            return Sanitize(title);
        }

        private static void AddPart(List<string> parts, string text)
        {
            string sanitized = Sanitize(text);
            // Empty pieces are dropped so that separators do not pile up; text made only of
            // whitespace is kept.
            if (!string.IsNullOrEmpty(sanitized))
            {
                parts.Add(sanitized);
            }
        }

        private static string Sanitize(string text)
        {
            return TextSanitizer.ForLog(text);
        }
    }
}

/*
 * Builds one spoken string for a confirmation dialog: title and description, each given a sentence
 * ending, followed by the confirm and decline labels inserted into their localized action
 * templates. Pieces that sanitize to blank are dropped. The rest are concatenated with no
 * separator, so the text parts rely on EnsureSentenceBoundary for spacing.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System.Collections.Generic;

namespace Dd2Accessibility.UI
{
    public static class ConfirmationDialogSpeechContent
    {
        public static string Build(string title, string description, string confirmLabel, string declineLabel)
        {
            var parts = new List<string>();
            AddTextPart(parts, title);
            AddTextPart(parts, description);
            AddLabeledAction(parts, Loc.Keys.UI_DIALOG_CONFIRM_ACTION, confirmLabel);
            AddLabeledAction(parts, Loc.Keys.UI_DIALOG_DECLINE_ACTION, declineLabel);
            // With every input blank the result is empty, which ConfirmationDialogAnnouncer treats
            // as nothing to say.
            return string.Join(string.Empty, parts.ToArray());
        }

        private static void AddTextPart(List<string> parts, string text)
        {
            var sanitized = TextSanitizer.ForLog(text);
            if (!string.IsNullOrWhiteSpace(sanitized))
            {
                parts.Add(EnsureSentenceBoundary(sanitized));
            }
        }

        private static void AddLabeledAction(List<string> parts, string templateKey, string label)
        {
            var sanitized = TextSanitizer.ForLog(label);
            if (!string.IsNullOrWhiteSpace(sanitized))
            {
                parts.Add(Loc.Get(templateKey, sanitized));
            }
        }

        /// <summary>
        /// Example: "Leave." becomes "Leave. ". Text already ending in one of the other listed
        /// endings is returned unchanged, and anything else gets the spaced ending appended.
        /// </summary>
        private static string EnsureSentenceBoundary(string text)
        {
            // These endings are localization key constants used as literal text, not looked-up
            // strings. A bare full stop still needs the space before the next part.
            if (text.EndsWith("."))
            {
                return text + " ";
            }

            if (text.EndsWith(Loc.Keys.UI_INLINE_SENTENCE_END_SPACE) ||
                text.EndsWith("。") || text.EndsWith(Loc.Keys.UI_INLINE_SENTENCE_END_JP_SPACE) ||
                text.EndsWith(Loc.Keys.UI_INLINE_SENTENCE_END_CJK_SPACE) ||
                text.EndsWith(Loc.Keys.UI_INLINE_SENTENCE_END_FULLWIDTH))
            {
                return text;
            }

            return text + Loc.Keys.UI_INLINE_SENTENCE_END_SPACE;
        }
    }
}

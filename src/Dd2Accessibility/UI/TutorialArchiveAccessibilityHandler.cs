/*
 * Speaks the selected Tutorial Archive page when its data context changes the description value.
 * The title and description are joined into one sentence, and AnnouncementQueue blocks repeats of
 * the same text from the same context.
 */
using System.Collections.Generic;
using Accessibility;
using Assets.Code.Data;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Assets.Code.UI.Pages;
using UnityEngine;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Announces the currently selected Tutorial Archive page.
    /// </summary>
    public static class TutorialArchiveAccessibilityHandler
    {
        private const string TutorialTitleKey = "tutorial_title";
        private const string TutorialDescriptionKey = "tutorial_description";

        private static readonly AnnouncementQueue Announcement = new AnnouncementQueue();

        /// <summary>
        /// Called for every key change, but only the description key triggers speech, so a title
        /// change alone is never announced. The title is read at the same time. Blank speech resets
        /// the queue before returning.
        /// </summary>
        public static void HandleTutorialArchiveDataContextChanged(DataContextBhv dataContext, string key)
        {
            if (key != TutorialDescriptionKey)
            {
                return;
            }

            if (dataContext == null)
            {
                ModLog.LogWarning2("Tutorial Archive description changed without a data context.");
                return;
            }

            string title = dataContext.GetStringValue(TutorialTitleKey);
            string description = dataContext.GetStringValue(TutorialDescriptionKey);
            string speech = TutorialArchiveSpeechContent.Build(title, description);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogWarning2("Tutorial Archive data context had no accessible title or description.");
                Announcement.Reset();
                return;
            }

            if (!Announcement.TryMarkAnnounced(dataContext.GetInstanceID(), speech))
            {
                ModLog.LogNotice("Tutorial Archive content update was spoken recently | action=suppress | text=" + speech);
                return;
            }

            ModLog.LogNotice("Tutorial Archive content spoken | text=" + speech);
            ScreenReaderService.Say(speech);
        }
    }

    public static class TutorialArchiveSpeechContent
    {
        /// <summary>
        /// Joins the sanitized, non-blank parts with a comma and space. A title T with a blank
        /// description gives just T; both blank give an empty string, which the handler treats as
        /// nothing to say.
        /// </summary>
        public static string Build(string title, string description)
        {
            List<string> parts = new List<string>();
            AppendNonEmpty(parts, title);
            AppendNonEmpty(parts, description);
            return string.Join(", ", parts.ToArray());
        }

        private static void AppendNonEmpty(List<string> parts, string text)
        {
            string value = TextSanitizer.ForLog(text);
            if (!string.IsNullOrWhiteSpace(value))
            {
                parts.Add(value);
            }
        }
    }
}

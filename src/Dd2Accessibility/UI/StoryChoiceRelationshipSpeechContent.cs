/*
 * Turns lists of relationship items into single localized sentences for speech. BuildPreview and
 * BuildResult format each item, drop empty results, join the rest with a localized separator, and
 * wrap the joined text in an outer localized template. An empty join yields an empty string, so
 * callers can skip speaking. The two readonly structs carry the data for each actor: a name and
 * tone for previews, and a name, change and leaning position for results.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System;
using System.Collections.Generic;

namespace Dd2Accessibility.UI
{
    public static class StoryChoiceRelationshipSpeechContent
    {
        public static string BuildPreview(IEnumerable<StoryChoiceRelationshipPreviewItem> items)
        {
            string joined = JoinItems(items, FormatPreviewItem);
            // This is empty when items is null or when every item formatted to blank.
            if (string.IsNullOrWhiteSpace(joined))
            {
                return string.Empty;
            }

            return Loc.Get("Story.Choice.RelationshipPreview.UnknownActor", new object[] { joined });
        }

        public static string BuildResult(IEnumerable<StoryChoiceRelationshipResultItem> items)
        {
            string joined = JoinItems(items, FormatResultItem);
            if (string.IsNullOrWhiteSpace(joined))
            {
                return string.Empty;
            }

            return Loc.Get("Story.Choice.RelationshipResult.UnknownActor", new object[] { joined });
        }

        private static string FormatPreviewItem(StoryChoiceRelationshipPreviewItem item)
        {
            // Names pass through TextSanitizer.ForLog before formatting, and a name that is blank
            // afterwards drops the item.
            string actorIdentity = Sanitize(item.ActorIdentity);
            if (string.IsNullOrWhiteSpace(actorIdentity))
            {
                return string.Empty;
            }

            string tone = item.IsPositive
                ? Loc.Get("Story.Choice.RelationshipPreview.Positive")
                : Loc.Get("Story.Choice.RelationshipPreview.Negative");
            return Loc.Get("Story.Choice.RelationshipPreview.Item", new object[] { actorIdentity, tone });
        }

        private static string FormatResultItem(StoryChoiceRelationshipResultItem item)
        {
            string actorIdentity = Sanitize(item.ActorIdentity);
            // A zero change is not spoken, which matches the caller, which also skips zero
            // changes.
            if (string.IsNullOrWhiteSpace(actorIdentity) || item.LeaningChange == 0)
            {
                return string.Empty;
            }

            // Positive values get an explicit plus sign and negatives keep their own minus, as in
            // +3 or -2. The leaning is then formatted from current and max, for example 4 and 10.
            string change = item.LeaningChange > 0
                ? "+" + item.LeaningChange.ToString()
                : item.LeaningChange.ToString();
            string leaning = Loc.Get("Story.Choice.RelationshipResult.Leaning", new object[] { item.CurrentLeaning, item.MaxLeaning });
            return Loc.Get("Story.Choice.RelationshipResult.Item", new object[] { actorIdentity, change, leaning });
        }

        private static string JoinItems<T>(IEnumerable<T> items, Func<T, string> format)
        {
            if (items == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            foreach (T item in items)
            {
                string part = format(item);
                if (!string.IsNullOrWhiteSpace(part))
                {
                    parts.Add(part);
                }
            }

            // Blank parts were filtered out above, so the separator never appears doubled or at
            // either end.
            return string.Join(Loc.Get("Story.Choice.RelationshipList.Separator"), parts.ToArray());
        }

        private static string Sanitize(string text)
        {
            return TextSanitizer.ForLog(text);
        }
    }

    /// <summary>
    /// An immutable pair of a described actor and whether the choice sides with that actor.
    /// </summary>
    public readonly struct StoryChoiceRelationshipPreviewItem
    {
        private readonly string actorIdentity;
        private readonly bool isPositive;

        public StoryChoiceRelationshipPreviewItem(string actorIdentity, bool isPositive)
        {
            this.actorIdentity = actorIdentity;
            this.isPositive = isPositive;
        }

        public string ActorIdentity
        {
            get { return actorIdentity; }
        }

        public bool IsPositive
        {
            get { return isPositive; }
        }
    }

    /// <summary>
    /// An immutable record of one affinity change, with the connection's leaning and maximum as
    /// read when the change was reported.
    /// </summary>
    public readonly struct StoryChoiceRelationshipResultItem
    {
        private readonly string actorIdentity;
        private readonly int leaningChange;
        private readonly int currentLeaning;
        private readonly int maxLeaning;

        public StoryChoiceRelationshipResultItem(string actorIdentity, int leaningChange, int currentLeaning, int maxLeaning)
        {
            this.actorIdentity = actorIdentity;
            this.leaningChange = leaningChange;
            this.currentLeaning = currentLeaning;
            this.maxLeaning = maxLeaning;
        }

        public string ActorIdentity
        {
            get { return actorIdentity; }
        }

        public int LeaningChange
        {
            get { return leaningChange; }
        }

        public int CurrentLeaning
        {
            get { return currentLeaning; }
        }

        public int MaxLeaning
        {
            get { return maxLeaning; }
        }
    }
}

/*
 * Builds the minimap's spoken strings from a biome label and a current node name. It picks a
 * localized template according to which of the two are non-blank after sanitizing and trimming.
 */
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class MinimapSpeechContent
    {
        /// <summary>Game localization keys read by the minimap speech.</summary>
        public static class Locale
        {
            /// <summary>The game's comma separator, also used between hero select control labels.</summary>
            public const string NameValueSeparatorKey = "comma_seperator";
        }

        public static string FormatOpened(string biomeLabel, string currentNode)
        {
            string labelText = Normalize(biomeLabel);
            string nodeText = Normalize(currentNode);

            // Example: a label with a blank node uses the label-only template, and both blank fall
            // through to the unavailable message.
            if (!string.IsNullOrWhiteSpace(labelText) && !string.IsNullOrWhiteSpace(nodeText))
            {
                return Loc.Get(StringTable.aCH(), labelText, nodeText);
            }

            if (!string.IsNullOrWhiteSpace(labelText))
            {
                return Loc.Get(StringTable.aCh(), labelText);
            }

            if (!string.IsNullOrWhiteSpace(nodeText))
            {
                return Loc.Get(StringTable.aCI(), nodeText);
            }

            return FormatUnavailable();
        }

        public static string FormatCurrentNode(string currentNode)
        {
            // Returns the node text only after sanitizing and trimming, without a template.
            return Normalize(currentNode);
        }

        public static string FormatUnavailable()
        {
            return Loc.Get(StringTable.aCi());
        }

        private static string Normalize(string text)
        {
            // Trims after sanitizing, so input made only of whitespace counts as missing in the
            // checks above.
            return TextSanitizer.ForLog(text).Trim();
        }
    }
}

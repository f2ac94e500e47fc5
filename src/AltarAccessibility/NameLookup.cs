using Dd2Accessibility.Localization;

namespace AltarAccessibility
{
    /// <summary>
    /// The add-on's own name for a combat token, from the localization table under
    /// "TokenName." plus the token id; empty when the table has none.
    /// </summary>
    internal static class NameLookup
    {
        private const string TokenNameKeyPrefix = "TokenName.";

        public static string GetTokenName(string tokenId)
        {
            if (string.IsNullOrWhiteSpace(tokenId))
            {
                return string.Empty;
            }

            string key = TokenNameKeyPrefix + tokenId;
            string name = Loc.Str(key);
            return name == key ? string.Empty : name;
        }
    }
}

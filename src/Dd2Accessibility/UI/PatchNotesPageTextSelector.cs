/*
 * Picks the current page's text when the index lies within the page array, else the fallback; null
 * entries and a null fallback become empty strings.
 */
namespace Dd2Accessibility.UI
{
    public static class PatchNotesPageTextSelector
    {
        public static string Select(string[] pageTexts, int currentPageIndex, string fallbackText)
        {
            if (pageTexts != null &&
                currentPageIndex >= 0 &&
                currentPageIndex < pageTexts.Length)
            {
                return pageTexts[currentPageIndex] ?? string.Empty;
            }

            return fallbackText ?? string.Empty;
        }
    }
}

/*
 * Formats patch-notes event details into one space-separated key=value log line in a fixed field
 * order; the lineIndex1 field carries lineIndex as passed.
 */
namespace Accessibility.ScreenNavigation
{
    internal static class LogLineFormatter
    {
        public static string FormatLogLine(
            string key,
            string type,
            int pageDisplay,
            int pageCount,
            int lineIndex,
            int lineCount)
        {
            return string.Format(
                "key={0} type={1} pageDisplay={2} pageCount={3} lineIndex1={4} lineCount={5}",
                key,
                type,
                pageDisplay,
                pageCount,
                lineIndex,
                lineCount);
        }
    }
}

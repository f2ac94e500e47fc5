namespace Accessibility
{
    /// <summary>
    /// Tags put in front of log lines.
    /// </summary>
    internal static class LogTags
    {
        public const string Confirmation = "[Confirmation]";
    }
}

namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Wording of a mod item's speech in SpeechFormatter.FormatItemSpeech: the toggle (title and
    /// state), the expand button (title and description), or the header (every part).
    /// </summary>
    internal enum ModOptionsAnnouncementProfile
    {
        ImportedModExpandedSection,
        ImportedModExpandable,
        ImportedModHeader
    }
}

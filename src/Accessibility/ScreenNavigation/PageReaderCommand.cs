namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// A page reader hotkey: read the top screen's text, or step to the next or previous line.
    /// </summary>
    internal enum PageReaderCommand
    {
        ReadPage,
        NextLine,
        PreviousLine
    }
}

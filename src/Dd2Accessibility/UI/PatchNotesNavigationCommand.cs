namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Line step decided from the navigate axis on the patch-notes screen.
    /// </summary>
    public enum PatchNotesNavigationCommand
    {
        None,
        NextLine,
        PreviousLine
    }
}

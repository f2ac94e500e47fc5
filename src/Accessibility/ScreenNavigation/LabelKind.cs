namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Outcome of LabelKindResolver: the first failing check when an options tab changes, or Ready.
    /// </summary>
    internal enum LabelKind
    {
        Untracked,
        TabNotSelected,
        GroupNotSelected,
        NoSelectable,
        Ready
    }
}

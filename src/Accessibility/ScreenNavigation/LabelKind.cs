namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Outcome of LabelKindResolver: the first failing check when an options tab changes, or Ready.
    /// OptionsMenuAnnouncer reads the same values under the letters L.None, L.a, L.B and L.b.
    /// </summary>
    internal enum LabelKind
    {
        Untracked,
        TabNotSelected,
        GroupNotSelected,
        NoSelectable,
        Ready,
        None = Untracked,
        a = TabNotSelected,
        B = GroupNotSelected,
        b = NoSelectable
    }
}

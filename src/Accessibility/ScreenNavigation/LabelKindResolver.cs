/*
 * Maps the same four flags, with the same precedence as FocusStateResolver, to a LabelKind: the
 * first false flag picks its kind, and only all true gives Ready. For example, tracked and focused
 * but not the group tab gives GroupNotSelected.
 */
namespace Accessibility.ScreenNavigation;

internal static class LabelKindResolver
{
    internal static LabelKind ResolveLabelKind(bool tracked, bool tabButtonSelected, bool groupTabSelected, bool selectableAvailable)
    {
        if (!tracked)
        {
            return LabelKind.Untracked;
        }

        if (!tabButtonSelected)
        {
            return LabelKind.TabNotSelected;
        }

        if (!groupTabSelected)
        {
            return LabelKind.GroupNotSelected;
        }

        if (!selectableAvailable)
        {
            return LabelKind.NoSelectable;
        }

        return LabelKind.Ready;
    }
}

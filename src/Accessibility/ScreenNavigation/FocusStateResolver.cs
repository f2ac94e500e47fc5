/*
 * Maps four focus flags to an OptionGroupStep, testing them in order so the first false flag
 * decides the step. For example, tracked but without the tab button focused gives LeaveTrackedTab
 * whatever the other two flags are. Only all four true gives SelectableAvailable.
 */
namespace Accessibility.ScreenNavigation;

internal static class FocusStateResolver
{
    internal static OptionGroupStep ResolveFocusState(bool tracked, bool tabButtonSelected, bool groupTabSelected, bool selectableAvailable)
    {
        if (!tracked)
        {
            return OptionGroupStep.UntrackedByOpenedEvent;
        }

        if (!tabButtonSelected)
        {
            return OptionGroupStep.LeaveTrackedTab;
        }

        if (!groupTabSelected)
        {
            return OptionGroupStep.NoAccessibleControls;
        }

        if (!selectableAvailable)
        {
            return OptionGroupStep.ButtonFocused;
        }

        return OptionGroupStep.SelectableAvailable;
    }
}

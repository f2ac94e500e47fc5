/*
 * Direction of one pause menu keyboard step: back or forward through the entries.
 */
namespace Dd2Accessibility.UI
{
    public enum PauseMenuKeyboardNavigationDirection
    {
        Previous,
        Next
    }
}

/*
 * Maps a navigate input to a patch-notes line command. Only performed input counts, the vertical
 * axis must reach 0.5 in either direction, and horizontal input is ignored.
 */
namespace Dd2Accessibility.UI
{
    public static class PatchNotesNavigationInput
    {
        private const float Threshold = 0.5f;

        public static PatchNotesNavigationCommand Decide(bool performed, float x, float y)
        {
            if (!performed)
            {
                return PatchNotesNavigationCommand.None;
            }

            // Controller/keyboard navigation axis is mathematical Y-up; down is negative.
            if (y <= -Threshold)
            {
                return PatchNotesNavigationCommand.NextLine;
            }

            // Example: y = 0.3 falls short of the threshold both ways, so the result is None.
            if (y >= Threshold)
            {
                return PatchNotesNavigationCommand.PreviousLine;
            }

            return PatchNotesNavigationCommand.None;
        }
    }
}

/*
 * Pure decision rules for which confirmation dialog button gets focus, given which buttons are
 * active. ResolveInitial prefers confirm. ResolveNext returns the only active button when just one
 * is active and None when neither is. Otherwise it flips between the two, so any current value
 * other than Confirm, None included, leads to Confirm.
 */
namespace AltarAccessibility
{
    internal static class DialogFocusResolver
    {
        public static ConfirmationDialogOption ResolveInitial(bool confirmActive, bool declineActive)
        {
            if (confirmActive)
            {
                return ConfirmationDialogOption.Confirm;
            }

            if (declineActive)
            {
                return ConfirmationDialogOption.Decline;
            }

            return ConfirmationDialogOption.None;
        }

        public static ConfirmationDialogOption ResolveNext(ConfirmationDialogOption current, bool confirmActive, bool declineActive)
        {
            if (!confirmActive && !declineActive)
            {
                return ConfirmationDialogOption.None;
            }

            if (confirmActive && !declineActive)
            {
                return ConfirmationDialogOption.Confirm;
            }

            if (!confirmActive)
            {
                return ConfirmationDialogOption.Decline;
            }

            if (current == ConfirmationDialogOption.Confirm)
            {
                return ConfirmationDialogOption.Decline;
            }

            return ConfirmationDialogOption.Confirm;
        }
    }
}

/*
 * Speaks a confirmation dialog's title, description and button labels as one combined string, but
 * only when the dialog instance exists and the built text is not blank; otherwise it logs a notice
 * and stays silent.
 */
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;

namespace AltarAccessibility
{
    internal static class ConfirmationDialogAnnouncer
    {
        public static void AnnounceDialog(
            ConfirmationDialogBhv instance,
            string title,
            string description,
            string confirmLabel,
            string declineLabel)
        {
            if (instance == null)
            {
                ModLog.LogNotice(Loc.Log.AP_SKIPPED_NULL);
                return;
            }

            var text = Dd2Accessibility.UI.ConfirmationDialogSpeechContent.Build(title, description, confirmLabel, declineLabel);
            if (string.IsNullOrWhiteSpace(text))
            {
                ModLog.LogNotice(Loc.Log.AP_SKIPPED_EMPTY);
                return;
            }

            ScreenReaderService.Say(text);
        }
    }
}

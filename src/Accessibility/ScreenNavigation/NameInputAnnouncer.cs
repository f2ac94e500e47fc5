/*
 * Tracks the one name-input dialog currently open, speaks its name on submit and speaks a notice
 * on change. OnNameDialogOpened must come first: it records the dialog and its sanitized name in
 * static fields. Later events for any other dialog are ignored with a warning. OnNameDialogClosed
 * clears the fields only for the recorded dialog.
 */
using App.Text;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;

namespace Accessibility.ScreenNavigation
{
    internal static class NameInputAnnouncer
    {
        private static NameInputDialogBhv activeDialog;
        private static string dialogName;

        internal static void OnNameDialogOpened(NameInputDialogBhv dialog, string name)
        {
            if (dialog == null)
            {
                ReportFailure(StringTable.aCZ());
                return;
            }

            // A second open replaces the recorded dialog without any close.
            activeDialog = dialog;
            dialogName = TextSanitizer.ForLog(name);
            ModLog.LogNotice(StringTable.aCz() + dialogName + StringTable.CachedText252());
        }

        internal static void OnNameDialogSubmitted(NameInputDialogBhv dialog)
        {
            if (dialog == null)
            {
                ReportFailure(StringTable.acA());
                return;
            }

            if (dialog != activeDialog)
            {
                ModLog.LogWarning2(StringTable.aca());
                return;
            }

            // Blank can mean the dialog opened with an empty name or the fields were already
            // cleared by a close.
            if (string.IsNullOrWhiteSpace(dialogName))
            {
                ReportFailure(StringTable.acB());
                return;
            }

            ScreenReaderService.Say(Loc.Get(StringTable.acb(), dialogName));
        }

        internal static void OnNameDialogChanged(NameInputDialogBhv dialog)
        {
            // Null is not rejected here: with no dialog recorded, a null dialog matches and the
            // notice is spoken.
            if (dialog != activeDialog)
            {
                ModLog.LogWarning2(StringTable.acC());
                return;
            }

            ScreenReaderService.Say(Loc.Get(StringTable.acc()));
        }

        internal static void OnNameDialogClosed(NameInputDialogBhv dialog)
        {
            // Closes for other dialogs are ignored without the warning the other handlers log.
            if (dialog != activeDialog)
            {
                return;
            }

            activeDialog = null;
            dialogName = string.Empty;
            ModLog.LogNotice(StringTable.acD());
        }

        private static void ReportFailure(string reason)
        {
            ModLog.LogError2(StringTable.acd() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.JY()));
        }
    }
}

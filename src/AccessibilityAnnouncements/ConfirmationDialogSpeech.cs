/*
 * Speaks a one-shot summary of a confirmation dialog when it opens, but only after Arm has been
 * called. Arm sets a flag that the next AnnounceDialogOpened call consumes, so each Arm yields at
 * most one announcement, and Disarm withdraws an arm that is still pending. The spoken summary
 * combines the caller's labels with the text of whichever control inside the dialog holds
 * EventSystem focus, with blanks and repeats removed by UniqueTextJoiner. OnDialogClosed forgets
 * the remembered dialog only when that same instance closes.
 */
using App.Text;
using Assets.Code.UI.Widgets;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    internal static class ConfirmationDialogSpeech
    {
        /// <summary>
        /// One-shot flag, set by Arm and cleared by the next AnnounceDialogOpened or by Disarm.
        /// </summary>
        private static bool isArmed;
        private static ConfirmationDialogBhv openDialog;

        public static void Arm()
        {
            isArmed = true;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3398());
        }

        public static void AnnounceDialogOpened(ConfirmationDialogBhv dialog, string title, string actionLabel, string descriptionLabel, string helpLabel)
        {
            if (!isArmed)
            {
                return;
            }

            // The flag is cleared before any early exit, so a null dialog or an empty summary
            // still uses up the arm.
            isArmed = false;
            openDialog = dialog;

            if (dialog == null)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3399());

                return;
            }

            var selectedLabel = ReadSelectedLabel(dialog);
            // Parts are passed by position and the earlier one wins on a repeat, so a selected
            // label equal to the title or action label is dropped; the localized extra part always
            // comes last.
            var summary = TextSanitizer.ForLog(UniqueTextJoiner.JoinDistinctParts(title, actionLabel, selectedLabel, descriptionLabel, helpLabel, Loc.Get(StringTable.Text3400())));

            if (string.IsNullOrWhiteSpace(summary))
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3401());

                return;
            }

            global::Diagnostics.ModLog.LogNotice(StringTable.Text3402() + summary);
            ScreenReaderService.Say(summary);
        }

        public static void Disarm()
        {
            if (!isArmed)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3403());

                return;
            }

            isArmed = false;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3404());
        }

        public static void OnDialogClosed(ConfirmationDialogBhv dialog)
        {
            // Compared by reference, so a close event for a different dialog leaves the remembered
            // one in place.
            if (dialog != openDialog)
            {
                return;
            }

            openDialog = null;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3405());
        }

        /// <summary>
        /// Returns the text of the focused control only when that control lies inside the dialog;
        /// otherwise it returns empty and logs a notice at the check that failed.
        /// </summary>
        private static string ReadSelectedLabel(ConfirmationDialogBhv dialog)
        {
            var eventSystem = EventSystem.current;

            if (eventSystem == null)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3406());

                return string.Empty;
            }

            var selectedObject = eventSystem.currentSelectedGameObject;

            if (selectedObject == null)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3407());

                return string.Empty;
            }

            var selectable = selectedObject.GetComponentInParent<Selectable>();

            if (selectable == null)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3408() + selectedObject.name);

                return string.Empty;
            }

            // IsChildOf also accepts the dialog's own transform, so a Selectable on the dialog
            // root counts as inside.
            if (!selectable.gameObject.transform.IsChildOf(dialog.transform))
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3409() + selectedObject.name + StringTable.Text3410() + selectable.gameObject.name);

                return string.Empty;
            }

            // Inactive children are included in the search, but IsReadable rejects them, so the
            // first enabled, active, non-blank TMP_Text in hierarchy order wins.
            foreach (var text in selectable.gameObject.GetComponentsInChildren<TMP_Text>(true))
            {
                if (IsReadable(text))
                {
                    return text.text;
                }
            }

            global::Diagnostics.ModLog.LogNotice(StringTable.Text3411() + selectable.gameObject.name);

            return string.Empty;
        }

        private static bool IsReadable(TMP_Text text)
        {
            return text != null
                && text.enabled
                && text.gameObject.activeInHierarchy
                && !string.IsNullOrWhiteSpace(text.text);
        }
    }
}

/*
 * Drives keyboard navigation and spoken feedback for one report screen at a time, using static
 * state shared by every method. CaptureFocus records the focus from before the screen is built.
 * BindReport then takes over that focus and starts tracking the screen. When the screen's form is
 * enabled, HandleFormEnabled finds the cancel and screenshot buttons and hooks value-change
 * listeners; in keyboard mode it chains the eight controls and focuses the summary. DescribeTarget
 * answers what to speak for a selection, and the submit methods follow a submission from start to
 * completion. RestoreFocus and ClearTrackedReportState undo the rewiring and put focus back on the
 * screen underneath.
 */
using Accessibility;
using Accessibility.ScreenNavigation;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameLocalization = Assets.Code.Locale.Localization;

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Keyboard navigation and screen reader announcements for the in-game
    /// problem report screen.
    /// </summary>
    internal static class UserReportScreenNavigator
    {
        private const int InputDeviceListenerPriority = -1000;
        private const string TitleKey = "user_report_screen_title";
        private const string CapturingScreenshotKey = "user_report_screen_capturing_screenshot";
        private const string ErrorMessageKey = "user_report_screen_error_msg";
        private const string SubmitProgressKey = "user_report_screen_submit_progress_msg";
        private const string CancelKey = "user_report_screen_cancel";
        private const string SubmitKey = "user_report_screen_submit";
        private const string AddScreenshotKey = "user_report_screen_add_screenshot";
        private const string AttachSaveFilesKey = "user_report_screen_attach_save_files";
        private const string AttachLogFilesKey = "user_report_screen_attach_log_files";
        private const string SummaryKey = "user_report_screen_summary";
        private const string DescriptionKey = "user_report_screen_description";

        /// <summary>
        /// Original navigation of each rewired control. A control's entry is recorded only the
        /// first time it is seen, so repeated refreshes never overwrite the pointer-mode settings.
        /// The map is emptied whenever the entries are written back.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> s_savedNavigation = new();
        /// <summary>
        /// The report screen currently tracked. The lifecycle entry points compare their argument
        /// to this reference and ignore any other instance.
        /// </summary>
        private static UserReportingUiBhv s_activeBhv;
        private static Button s_backButton;
        private static Button s_captureScreenshotButton;
        /// <summary>
        /// Focus captured by CaptureFocus before a report is built. BindReport moves it into
        /// s_savedSelectable and s_savedScreen and clears these fields, so one capture serves at
        /// most one report.
        /// </summary>
        private static Selectable s_selectionBeforeBuild;
        private static GameObject s_screenBeforeBuild;
        private static Selectable s_savedSelectable;
        private static GameObject s_savedScreen;
        private static bool s_subscribed;
        /// <summary>
        /// Set once the buttons are found and the listeners installed for the current report.
        /// Describing, the shortcut, device-change handling and the listeners stay inert until it
        /// is true.
        /// </summary>
        private static bool s_reportNavigationRepaired;
        private static bool s_selectionGuardsInstalled;
        private static bool s_reportSubmitting;
        private static bool s_reportSubmitCompleted;
        /// <summary>
        /// While true, the category and attachment listeners stay silent. It is raised when a
        /// submit starts or completes, and lowered when the form is shown again or the submit flag
        /// rises without a submission running.
        /// </summary>
        private static bool s_announcementsSuppressed;
        /// <summary>
        /// True only around the selection call in FocusReportSummaryField, so IsSummaryTarget can
        /// recognise this class's own focus move.
        /// </summary>
        private static bool s_internalFocusRepairInProgress;
        /// <summary>
        /// Limits the spoken failure message to once per tracked report; every failure is still
        /// logged. ClearTrackedReportState re-arms it.
        /// </summary>
        private static bool s_navigationFailureReported;
        /// <summary>
        /// Last progress text spoken, used to drop exact repeats. It resets whenever a new
        /// submission begins.
        /// </summary>
        private static string s_lastPublicProgressText = string.Empty;

        /// <summary>
        /// Idempotent: while already subscribed a second call returns early, so the listener is
        /// never added twice.
        /// </summary>
        public static void SubscribeInputDevice()
        {
            if (s_subscribed)
            {
                return;
            }

            EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, InputDeviceListenerPriority);
            s_subscribed = true;
            ModLog.LogNotice(Loc.ReportSubscribed);
        }
        /// <summary>
        /// Removes the listener only if it was added. It then tears down any tracked report and
        /// drops any pending pre-build capture, so calling it twice is harmless.
        /// </summary>
        public static void Unsubscribe()
        {
            if (s_subscribed)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            ClearTrackedReportState();
            s_selectionBeforeBuild = null;
            s_screenBeforeBuild = null;
            s_subscribed = false;
            ModLog.LogNotice(Loc.ReportUnsubscribed);
        }

        /// <summary>
        /// Tears down any previously tracked report first. It then hands the pre-build focus over
        /// as the target RestoreFocus will use, and clears the pre-build fields. A null screen
        /// leaves nothing tracked and speaks the failure message.
        /// </summary>
        public static void BindReport(UserReportingUiBhv bhv)
        {
            Selectable savedSelection = s_selectionBeforeBuild;
            GameObject savedSelectableScreen = s_screenBeforeBuild;
            ClearTrackedReportState();

            if (bhv == null)
            {
                FailNavigation(Loc.ReportFailed);
                return;
            }

            s_activeBhv = bhv;
            s_savedSelectable = savedSelection;
            s_savedScreen = savedSelectableScreen;
            s_selectionBeforeBuild = null;
            s_screenBeforeBuild = null;
            ScreenTextSnapshot.LogHierarchy(Loc.ReportScreenName, bhv.gameObject);

            Announce(Loc.ReportTitle);
            ModLog.LogNotice(Loc.ReportOpened);
        }

        /// <summary>
        /// Reports whether the screen is in its user-report state, logging only when it is. Unlike
        /// the other entry points it does not compare bhv with the tracked report, and bhv must not
        /// be null.
        /// </summary>
        internal static bool IsStateActive(UserReportingUiBhv bhv)
        {
            bool isReportState = bhv.State == UserReportingState.UserReport;
            if (isReportState) ModLog.LogNotice(Loc.ReportStateActive);
            return isReportState;
        }
        /// <summary>
        /// Called as the report closes, for the tracked report only. The focus saved at bind time
        /// is copied out before ClearTrackedReportState erases it, then used to move keyboard focus
        /// onto the screen underneath.
        /// </summary>
        public static void RestoreFocus(UserReportingUiBhv bhv)
        {
            if (!IsCurrentReport(bhv))
            {
                return;
            }

            // Computed before ClearTrackedReportState, which resets both submit flags. True only
            // when a submit began here, never completed and is no longer running.
            bool announceCapture = s_reportSubmitting
                                   && !s_reportSubmitCompleted
                                   && !bhv.IsSubmitting();

            Selectable savedSelectable = s_savedSelectable;
            GameObject savedScreen = s_savedScreen;
            ClearTrackedReportState();
            MoveFocusToReportTargetIfNeeded(savedSelectable, savedScreen);

            if (announceCapture)
            {
                ScreenReaderService.Say(Loc.Get(Loc.ReportSubmitCapturing));
            }
        }
        /// <summary>
        /// Records the keyboard selection and the top screen so they can be restored when the
        /// report closes. Any earlier capture is dropped first, so pointer mode or a failed check
        /// leaves nothing stale behind.
        /// </summary>
        public static void CaptureFocus()
        {
            s_selectionBeforeBuild = null;
            s_screenBeforeBuild = null;

            if (!IsKeyboardMode())
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
            {
                FailNavigation(Loc.ReportRuntimeNoSelection);
                return;
            }

            if (!ScreenStackBhv.HasInstance(false))
            {
                FailNavigation(Loc.ReportRuntimeNoScreenStack);
                return;
            }

            ScreenStackBhv.ScreenOrderItem topItem = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            // The selected object may be a child of its control, so the nearest Selectable above
            // it is used. The search includes inactive objects, and the checks below then reject
            // inactive, disabled or non-interactable ones and ones outside the top screen.
            Selectable selectable = eventSystem.currentSelectedGameObject.GetComponentInParent<Selectable>(true);
            if (topItem == null ||
                topItem.m_screenObj == null ||
                selectable == null ||
                !selectable.enabled ||
                !selectable.gameObject.activeInHierarchy ||
                !selectable.IsInteractable() ||
                !IsOrHasParent(selectable.gameObject, topItem.m_screenObj))
            {
                FailNavigation(Loc.ReportRuntimeSelectionInvalid);
                return;
            }

            s_selectionBeforeBuild = selectable;
            s_screenBeforeBuild = topItem.m_screenObj;
            ModLog.LogNotice(Loc.ReportFocusCaptured + GetHierarchyPath(selectable.transform) + Loc.ReportScreenSeparator + topItem.m_screenObj.name);
        }
        /// <summary>
        /// Acts only for the tracked report's own form while both are active. On the first success
        /// it locates the two extra buttons and hooks the listeners. If a required control is
        /// missing it fails and stays unrepaired, so a later enable tries again. Every enable then
        /// unmutes announcements and applies keyboard or pointer navigation.
        /// </summary>
        public static void HandleFormEnabled(UserReportScreenWidgetBhv form)
        {
            if (s_activeBhv == null ||
                form == null ||
                !ReferenceEquals(form, s_activeBhv.UserReportForm) ||
                !s_activeBhv.gameObject.activeInHierarchy ||
                !form.gameObject.activeInHierarchy)
            {
                return;
            }

            ScreenTextSnapshot.LogHierarchy(Loc.ReportFormName, form.gameObject);
            if (!s_reportNavigationRepaired)
            {
                // Located by the method their persistent click binding calls on this screen. For
                // example, a button whose click targets bhv with the method BackButtonPressed
                // becomes the cancel button.
                s_backButton = FindButtonInScreen(s_activeBhv, nameof(UserReportingUiBhv.BackButtonPressed));
                s_captureScreenshotButton = FindButtonInScreen(s_activeBhv, nameof(UserReportingUiBhv.CaptureScreenshotButtonPressed));

                if (!RequiredControlsPresent())
                {
                    FailNavigation(Loc.ReportRepairMissingControls);
                    return;
                }

                InstallSelectionGuards();
                s_reportNavigationRepaired = true;
            }

            s_announcementsSuppressed = false;
            if (IsKeyboardMode())
            {
                RefreshControlsForKeyboardAndGamepad();
                FocusReportSummaryField();
            }
            else
            {
                RestorePointerOnlyNavigation();
                Announce(Loc.ReportAvailable);
            }
        }

        /// <summary>
        /// Builds the spoken text for a selection on the tracked report. Controls are tried in a
        /// fixed order and the first match wins. The result is empty when nothing matches or the
        /// report is not the top screen. Matching goes through IsOrHasParent, so a child of a
        /// control, such as its text, is described as that control.
        /// </summary>
        public static string DescribeTarget(GameObject selected)
        {
            if (!s_reportNavigationRepaired || selected == null || !IsCurrentReportScreenActive())
            {
                return string.Empty;
            }

            InputField summaryInput = s_activeBhv.SummaryInput;
            if (IsOrHasParent(selected, summaryInput == null ? null : summaryInput.gameObject))
            {
                return LabelValueFormatter.FormatOptionalValue(
                    Get(Loc.ReportSummaryLabel),
                    summaryInput.text);
            }

            Dropdown categoryDropdown = s_activeBhv.CategoryDropdown;
            // Checked before the dropdown itself: when the selection sits on a toggle whose text
            // matches a known category option, that option's label is read instead of the
            // dropdown's current value.
            string selectedCategory = GetSelectedCategoryLabel(selected);
            if (!string.IsNullOrWhiteSpace(selectedCategory))
            {
                return selectedCategory;
            }

            if (IsOrHasParent(selected, categoryDropdown == null ? null : categoryDropdown.gameObject))
            {
                return GetSelectedCategoryDisplayText();
            }

            InputField descriptionInput = s_activeBhv.DescriptionInput;
            if (IsOrHasParent(selected, descriptionInput == null ? null : descriptionInput.gameObject))
            {
                return LabelValueFormatter.FormatOptionalValue(
                    Get(Loc.ReportDescriptionLabel),
                    descriptionInput.text);
            }

            Toggle saveToggle = s_activeBhv.AttachSaveFilesToggle;
            if (IsOrHasParent(selected, saveToggle == null ? null : saveToggle.gameObject))
            {
                return LabelValueFormatter.FormatToggleValue(
                    Get(Loc.ReportAttachSaveFiles),
                    saveToggle.isOn);
            }

            Toggle logToggle = s_activeBhv.AttachLogFilesToggle;
            if (IsOrHasParent(selected, logToggle == null ? null : logToggle.gameObject))
            {
                return LabelValueFormatter.FormatToggleValue(
                    Get(Loc.ReportAttachLogFiles),
                    logToggle.isOn);
            }

            if (IsOrHasParent(selected, s_backButton == null ? null : s_backButton.gameObject))
            {
                return Get(Loc.ReportCancel);
            }

            if (IsOrHasParent(selected, s_activeBhv.SubmitButton == null ? null : s_activeBhv.SubmitButton.gameObject))
            {
                string announcement = Get(Loc.ReportSubmit);
                // With a blank summary, the summary label is added as the value after the submit
                // text. A missing summary field skips this and reads just the submit text.
                return summaryInput == null || !string.IsNullOrWhiteSpace(summaryInput.text)
                    ? announcement
                    : LabelValueFormatter.FormatLabelValue(announcement, Get(Loc.ReportSummaryLabel));
            }

            if (IsOrHasParent(selected, s_captureScreenshotButton == null ? null : s_captureScreenshotButton.gameObject))
            {
                return Get(Loc.ReportAddScreenshot);
            }

            return string.Empty;
        }

        /// <summary>
        /// True for anything inside the tracked screen. It is also true for a selection whose
        /// enclosing toggle shows a known category option's text, even when that toggle lies
        /// outside the screen's hierarchy.
        /// </summary>
        public static bool IsDescribable(GameObject selected)
        {
            return s_reportNavigationRepaired
                && selected != null
                && IsCurrentReportScreenActive()
                && (IsOrHasParent(selected, s_activeBhv.gameObject) || !string.IsNullOrWhiteSpace(GetSelectedCategoryLabel(selected)));
        }

        /// <summary>
        /// True only while FocusReportSummaryField is moving the selection onto the summary field,
        /// so a caller can tell that move apart from any other selection change.
        /// </summary>
        public static bool IsSummaryTarget(GameObject selected)
        {
            return s_internalFocusRepairInProgress
                && s_activeBhv != null
                && IsOrHasParent(
                    selected,
                    s_activeBhv.SummaryInput == null ? null : s_activeBhv.SummaryInput.gameObject);
        }

        /// <summary>
        /// Handles Ctrl with Return or keypad Enter, and without Shift, Alt or Command, while the
        /// description field is focused and being edited. It ends editing, moves focus to the
        /// save-files toggle and consumes the event. In every other case, including an unusable
        /// toggle, it returns false and changes nothing.
        /// </summary>
        public static bool TryHandleSubmitShortcut(Event inputEvent)
        {
            if (inputEvent == null ||
                inputEvent.type != EventType.KeyDown ||
                inputEvent.keyCode != KeyCode.Return && inputEvent.keyCode != KeyCode.KeypadEnter ||
                (inputEvent.modifiers & EventModifiers.Control) == 0 ||
                (inputEvent.modifiers & (EventModifiers.Shift | EventModifiers.Alt | EventModifiers.Command)) != 0 ||
                !s_reportNavigationRepaired ||
                !IsKeyboardMode() ||
                !IsCurrentReportScreenActive())
            {
                return false;
            }

            InputField descriptionInput = s_activeBhv.DescriptionInput;
            Toggle saveFilesToggle = s_activeBhv.AttachSaveFilesToggle;
            EventSystem eventSystem = EventSystem.current;
            if (descriptionInput == null
                || saveFilesToggle == null
                || eventSystem == null
                || !descriptionInput.isFocused
                || !IsOrHasParent(eventSystem.currentSelectedGameObject, descriptionInput.gameObject)
                || !saveFilesToggle.enabled
                || !saveFilesToggle.gameObject.activeInHierarchy
                || !saveFilesToggle.IsInteractable())
            {
                return false;
            }

            descriptionInput.DeactivateInputField();
            EventSystem.current.SetSelectedGameObject(saveFilesToggle.gameObject);
            // Marking the event used keeps later IMGUI handlers from acting on this key press.
            inputEvent.Use();
            ModLog.LogLabeled(ScreenReaderService.PrefixListenMode, Loc.ReportSubmitShortcutUsed);
            return true;
        }

        /// <summary>
        /// Mutes the value-change listeners when the tracked report has a report object and no
        /// submission is already running. The result tells the caller whether this guard was
        /// applied.
        /// </summary>
        public static bool TryBeginSubmit(UserReportingUiBhv bhv)
        {
            bool shouldGuard = IsCurrentReport(bhv) && bhv.CurrentUserReport != null && !bhv.IsSubmitting();
            if (shouldGuard)
            {
                s_announcementsSuppressed = true;
            }

            return shouldGuard;
        }

        /// <summary>
        /// Only a rising flag for the tracked report matters. If the screen is not actually
        /// submitting, the mute set by TryBeginSubmit is lifted. Otherwise submit tracking starts,
        /// the progress repeat check is reset and the submitting message is spoken.
        /// </summary>
        public static void OnSubmitChanged(UserReportingUiBhv bhv, bool isSubmitting)
        {
            if (!isSubmitting || !IsCurrentReport(bhv))
            {
                return;
            }

            if (!bhv.IsSubmitting())
            {
                s_announcementsSuppressed = false;
                return;
            }

            s_reportSubmitting = true;
            s_reportSubmitCompleted = false;
            s_lastPublicProgressText = string.Empty;
            Announce(Loc.ReportSubmitting);
        }
        /// <summary>
        /// Speaks progress only while a tracked submit is running. Blank text and text identical to
        /// the last spoken text are skipped, so when two calls see the same text only the first is
        /// heard.
        /// </summary>
        public static void AnnounceProgress(UserReportingUiBhv bhv)
        {
            if (!IsCurrentReport(bhv) || !s_reportSubmitting || !bhv.IsSubmitting() || bhv.ProgressText == null)
            {
                return;
            }

            string progressText = TextSanitizer.ForLog(bhv.ProgressText.text);
            if (string.IsNullOrWhiteSpace(progressText) ||
                string.Equals(progressText, s_lastPublicProgressText, StringComparison.Ordinal))
            {
                return;
            }

            s_lastPublicProgressText = progressText;
            ScreenReaderService.Say(LabelValueFormatter.FormatLabelValue(Get(Loc.ReportSubmitting), progressText));
        }
        /// <summary>
        /// Ignored unless a submit was tracked for this report. Marking completion keeps
        /// RestoreFocus from speaking the capture message. Announcements then stay muted until the
        /// form is shown again.
        /// </summary>
        public static void OnSubmitCompleted(UserReportingUiBhv bhv)
        {
            if (!IsCurrentReport(bhv) || !s_reportSubmitting)
            {
                return;
            }

            s_reportSubmitCompleted = true;
            s_announcementsSuppressed = true;
            Announce(Loc.ReportSubmitSuccess);
        }

        public static void OnCancel(UserReportingUiBhv bhv)
        {
            if (IsCurrentReport(bhv))
            {
                Announce(Loc.ReportTitle);
            }
        }
        /// <summary>
        /// Mutes the value-change listeners for the tracked report only; HandleFormEnabled or
        /// ClearTrackedReportState lifts the mute.
        /// </summary>
        public static void SuppressAnnouncements(UserReportingUiBhv bhv)
        {
            if (IsCurrentReport(bhv))
            {
                s_announcementsSuppressed = true;
            }
        }
        /// <summary>
        /// Switches navigation live once the report is repaired. Any non-keyboard device gets the
        /// saved pointer navigation back, and the keyboard gets the control chain and summary focus
        /// again.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (!s_reportNavigationRepaired || evt == null)
            {
                return;
            }

            if (evt.m_inputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                RestorePointerOnlyNavigation();
            }
            else
            {
                RefreshControlsForKeyboardAndGamepad();
                FocusReportSummaryField();
            }
        }

        /// <summary>
        /// Picks where keyboard focus goes after the report closes, in priority order. It first
        /// keeps a live selection already on the top screen. Otherwise it restores the saved
        /// control if the top screen is the one it was saved from and the control is still usable.
        /// Failing that, it focuses the first options control when the top screen is the options
        /// menu. If none applies it fails, with a reason that says whether the screen matched.
        /// </summary>
        private static void MoveFocusToReportTargetIfNeeded(Selectable savedSelectable, GameObject savedScreen)
        {
            if (!IsKeyboardMode())
            {
                ModLog.LogNotice(Loc.ReportFocusRestoreSkipped);
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || !ScreenStackBhv.HasInstance(false))
            {
                FailNavigation(Loc.ReportRestoreUnavailable);
                return;
            }

            ScreenStackBhv.ScreenOrderItem topItem = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            if (topItem == null || topItem.m_screenObj == null)
            {
                ModLog.LogNotice(Loc.ReportRestoreNoScreen);
                return;
            }

            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected != null && selected.activeInHierarchy && IsOrHasParent(selected, topItem.m_screenObj))
            {
                ModLog.LogNotice(Loc.ReportFocusKept + GetHierarchyPath(selected.transform));
                return;
            }

            bool returnedToSavedScreen = savedScreen != null && topItem.m_screenObj == savedScreen;
            if (returnedToSavedScreen &&
                savedSelectable != null &&
                savedSelectable.enabled &&
                savedSelectable.gameObject.activeInHierarchy &&
                savedSelectable.IsInteractable() &&
                IsOrHasParent(savedSelectable.gameObject, topItem.m_screenObj))
            {
                ModLog.LogNotice(Loc.ReportFocusRestored + GetHierarchyPath(savedSelectable.transform));
                EventSystem.current.SetSelectedGameObject(savedSelectable.gameObject);
                return;
            }

            OptionsMenuUiBhv optionsMenu = topItem.m_screenObj.GetComponent<OptionsMenuUiBhv>();
            if (optionsMenu != null)
            {
                ModLog.LogWarning2(Loc.ReportFocusOptionsMenu);
                OptionsMenuFocuser.FocusFirstOptionControl(optionsMenu);
                return;
            }

            FailNavigation(returnedToSavedScreen ? Loc.ReportSavedFocusUnavailable : Loc.ReportScreenChanged);
        }

        /// <summary>
        /// Leaves focus alone when it is already anywhere inside the form, so a device-change
        /// refresh does not pull focus off the user's current control. Otherwise it focuses the
        /// summary field and speaks the availability message together with the summary's label and
        /// value.
        /// </summary>
        private static void FocusReportSummaryField()
        {
            if (s_activeBhv == null ||
                s_activeBhv.SummaryInput == null ||
                EventSystem.current == null)
            {
                FailNavigation(Loc.NoActiveReport);
                return;
            }

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && IsOrHasParent(selected, s_activeBhv.UserReportForm.gameObject))
            {
                return;
            }

            s_internalFocusRepairInProgress = true;
            EventSystem.current.SetSelectedGameObject(s_activeBhv.SummaryInput.gameObject);
            s_internalFocusRepairInProgress = false;

            string value = LabelValueFormatter.FormatOptionalValue(
                Get(Loc.ReportSummaryLabel),
                s_activeBhv.SummaryInput.text);
            ScreenReaderService.Say(LabelValueFormatter.FormatLabelValue(
                Get(Loc.ReportAvailable),
                value));
            ModLog.LogNotice(Loc.ReportFocusSummary);
        }

        /// <summary>
        /// Adds the three value-change listeners once per tracked report. HandleFormEnabled has
        /// already checked that these controls exist.
        /// </summary>
        private static void InstallSelectionGuards()
        {
            if (s_selectionGuardsInstalled)
            {
                return;
            }

            s_activeBhv.CategoryDropdown.onValueChanged.AddListener(OnCategoryChanged);
            s_activeBhv.AttachSaveFilesToggle.onValueChanged.AddListener(OnSaveFilesChanged);
            s_activeBhv.AttachLogFilesToggle.onValueChanged.AddListener(OnLogFilesChanged);
            s_selectionGuardsInstalled = true;
        }
        /// <summary>
        /// With no report tracked the flag is simply reset, since there are no controls to detach
        /// from. Otherwise each listener is removed from its control if that control still exists.
        /// </summary>
        private static void RemoveSelectionGuards()
        {
            if (!s_selectionGuardsInstalled || s_activeBhv == null)
            {
                s_selectionGuardsInstalled = false;
                return;
            }

            if (s_activeBhv.CategoryDropdown != null)
            {
                s_activeBhv.CategoryDropdown.onValueChanged.RemoveListener(OnCategoryChanged);
            }

            if (s_activeBhv.AttachSaveFilesToggle != null)
            {
                s_activeBhv.AttachSaveFilesToggle.onValueChanged.RemoveListener(OnSaveFilesChanged);
            }

            if (s_activeBhv.AttachLogFilesToggle != null)
            {
                s_activeBhv.AttachLogFilesToggle.onValueChanged.RemoveListener(OnLogFilesChanged);
            }

            s_selectionGuardsInstalled = false;
        }
        /// <summary>
        /// The index argument is not used; the spoken text comes from the dropdown's current
        /// option.
        /// </summary>
        private static void OnCategoryChanged(int value)
        {
            if (!s_announcementsSuppressed && s_reportNavigationRepaired)
            {
                ScreenReaderService.Say(GetSelectedCategoryDisplayText());
            }
        }

        private static void OnSaveFilesChanged(bool value)
        {
            if (!s_announcementsSuppressed && s_reportNavigationRepaired)
            {
                ScreenReaderService.Say(LabelValueFormatter.FormatToggleValue(Get(Loc.ReportAttachSaveFiles), value));
            }
        }

        private static void OnLogFilesChanged(bool value)
        {
            if (!s_announcementsSuppressed && s_reportNavigationRepaired)
            {
                ScreenReaderService.Say(LabelValueFormatter.FormatToggleValue(Get(Loc.ReportAttachLogFiles), value));
            }
        }

        /// <summary>
        /// Chains the controls in GetReportControls order: up and left go to the previous control,
        /// down and right to the next, with no wrap. For example, the description field goes up to
        /// the category dropdown and down to the save toggle, and the summary has no up target.
        /// Each control's original navigation is saved before it is changed.
        /// </summary>
        private static void RefreshControlsForKeyboardAndGamepad()
        {
            List<Selectable> controls = GetReportControls();
            // AddControl drops disabled or inactive controls. A hidden screenshot button, for
            // example, makes the count 7 and aborts before any navigation is changed.
            if (controls.Count != 8)
            {
                FailNavigation(string.Format(Loc.ReportControlCountMismatch, controls.Count));
                return;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                Selectable control = controls[i];
                CaptureNavigation(control);

                Selectable previous = i == 0 ? null : controls[i - 1];
                Selectable next = i == controls.Count - 1 ? null : controls[i + 1];
                Navigation navigation = control.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = previous;
                navigation.selectOnLeft = previous;
                navigation.selectOnDown = next;
                navigation.selectOnRight = next;
                control.navigation = navigation;
            }

            ModLog.LogNotice(Loc.ReportNavigationApplied);
        }
        private static void CaptureNavigation(Selectable selectable)
        {
            if (!s_savedNavigation.ContainsKey(selectable))
            {
                s_savedNavigation.Add(selectable, selectable.navigation);
            }
        }
        /// <summary>
        /// Writes back every saved navigation, skipping controls destroyed since they were saved
        /// (Unity's overloaded null check). It then forgets them all, so a second call does
        /// nothing.
        /// </summary>
        private static void RestorePointerOnlyNavigation()
        {
            foreach (KeyValuePair<Selectable, Navigation> entry in s_savedNavigation)
            {
                if (entry.Key != null)
                {
                    entry.Key.navigation = entry.Value;
                }
            }

            if (s_savedNavigation.Count > 0)
            {
                ModLog.LogNotice(Loc.ReportPointerNavigationRestored);
            }

            s_savedNavigation.Clear();
        }

        /// <summary>
        /// The order of these calls is the keyboard order: summary, category, description, the two
        /// attachment toggles, cancel, submit, screenshot.
        /// </summary>
        private static List<Selectable> GetReportControls()
        {
            var controls = new List<Selectable>();
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.SummaryInput);
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.CategoryDropdown);
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.DescriptionInput);
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.AttachSaveFilesToggle);
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.AttachLogFilesToggle);
            AddControl(controls, s_backButton);
            AddControl(controls, s_activeBhv == null ? null : s_activeBhv.SubmitButton);
            AddControl(controls, s_captureScreenshotButton);
            return controls;
        }
        private static void AddControl(List<Selectable> controls, Selectable selectable)
        {
            if (selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy)
            {
                controls.Add(selectable);
            }
        }
        /// <summary>
        /// Searches every Button under the screen, inactive ones included. It returns the first one
        /// whose persistent click listener targets bhv itself and calls the named method, or null.
        /// Listeners added at runtime are not persistent and so are not found.
        /// </summary>
        private static Button FindButtonInScreen(UserReportingUiBhv bhv, string methodName)
        {
            Button[] buttons = bhv.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button candidate = buttons[i];
                int eventCount = candidate.onClick.GetPersistentEventCount();
                for (int callIndex = 0; callIndex < eventCount; callIndex++)
                {
                    if (ReferenceEquals(candidate.onClick.GetPersistentTarget(callIndex), bhv) &&
                        string.Equals(candidate.onClick.GetPersistentMethodName(callIndex), methodName, StringComparison.Ordinal))
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the selected option's text, resolved through GetPublicControlText. A missing
        /// dropdown or an out-of-range value, such as value 3 with three options, fails and yields
        /// empty.
        /// </summary>
        private static string GetSelectedCategoryDisplayText()
        {
            Dropdown categoryDropdown = s_activeBhv == null ? null : s_activeBhv.CategoryDropdown;
            if (categoryDropdown == null ||
                categoryDropdown.options == null ||
                categoryDropdown.value < 0 ||
                categoryDropdown.value >= categoryDropdown.options.Count)
            {
                FailNavigation(Loc.ReportCategoryUnreadable);
                return string.Empty;
            }

            return GetPublicControlText(categoryDropdown.options[categoryDropdown.value].text);
        }
        /// <summary>
        /// Treats the selection as a dropdown option item when the Toggle above it is neither
        /// attachment toggle. It returns the first of that toggle's texts that equals a category
        /// option's text, or empty. The selection must not be null; both callers check this first.
        /// </summary>
        private static string GetSelectedCategoryLabel(GameObject selected)
        {
            if ((s_activeBhv == null ? null : s_activeBhv.CategoryDropdown) == null)
            {
                return string.Empty;
            }

            Toggle optionToggle = selected.GetComponentInParent<Toggle>(true);
            if (optionToggle == null ||
                ReferenceEquals(optionToggle, s_activeBhv.AttachSaveFilesToggle) ||
                ReferenceEquals(optionToggle, s_activeBhv.AttachLogFilesToggle))
            {
                return string.Empty;
            }

            Text[] texts = optionToggle.GetComponentsInChildren<Text>(true);
            for (int textIndex = 0; textIndex < texts.Length; textIndex++)
            {
                string label = GetPublicControlText(texts[textIndex].text);
                if (IsKnownCategoryOption(label))
                {
                    return label;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Both sides go through GetPublicControlText, so an option stored as a localization key
        /// still matches its translated label.
        /// </summary>
        private static bool IsKnownCategoryOption(string label)
        {
            Dropdown categoryDropdown = s_activeBhv == null ? null : s_activeBhv.CategoryDropdown;
            if (categoryDropdown == null ||
                categoryDropdown.options == null ||
                string.IsNullOrWhiteSpace(label))
            {
                return false;
            }

            for (int optionIndex = 0; optionIndex < categoryDropdown.options.Count; optionIndex++)
            {
                if (string.Equals(
                        GetPublicControlText(categoryDropdown.options[optionIndex].text),
                        label,
                        StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Text beginning with "$" is treated as a localization key and replaced by its
        /// translation. Other text is returned sanitized but otherwise unchanged.
        /// </summary>
        private static string GetPublicControlText(string text)
        {
            string sanitized = TextSanitizer.ForLog(text);
            return sanitized.StartsWith("$", StringComparison.Ordinal)
                ? Get(sanitized)
                : sanitized;
        }
        /// <summary>
        /// A lookup result that is blank or equal to the key itself counts as missing. Every
        /// failure logs, may speak the failure message, and returns empty so the caller speaks
        /// nothing.
        /// </summary>
        private static string Get(string key)
        {
            if (string.IsNullOrWhiteSpace(key) ||
                !Singleton<GameLocalization>.TryGetInstance(out GameLocalization localization))
            {
                FailNavigation(Loc.ReportLocalizationUnavailable + (key ?? Loc.NA));
                return string.Empty;
            }

            string text = TextSanitizer.ForLog(localization.TryGetString(key, false));
            if (string.IsNullOrWhiteSpace(text) || string.Equals(text, key, StringComparison.Ordinal))
            {
                FailNavigation(Loc.ReportLocalizationMissing + key);
                return string.Empty;
            }

            return text;
        }
        /// <summary>
        /// Takes a localization key, not display text, and stays silent when the lookup fails.
        /// </summary>
        private static void Announce(string value)
        {
            string announcement = Get(value);
            if (!string.IsNullOrWhiteSpace(announcement))
            {
                ScreenReaderService.Say(announcement);
            }
        }

        private static bool RequiredControlsPresent()
        {
            return s_activeBhv != null
                   && s_activeBhv.SummaryInput != null
                   && s_activeBhv.CategoryDropdown != null
                   && s_activeBhv.DescriptionInput != null
                   && s_activeBhv.AttachSaveFilesToggle != null
                   && s_activeBhv.AttachLogFilesToggle != null
                   && s_backButton != null
                   && s_activeBhv.SubmitButton != null
                   && s_captureScreenshotButton != null;
        }
        /// <summary>
        /// Compares by reference: a different instance of the same screen is never treated as the
        /// current report.
        /// </summary>
        private static bool IsCurrentReport(UserReportingUiBhv bhv)
        {
            return bhv != null && ReferenceEquals(bhv, s_activeBhv);
        }
        /// <summary>
        /// True only when the tracked screen is active and is itself the top-most screen. Another
        /// screen opened over the report therefore suspends describing and the shortcut.
        /// </summary>
        private static bool IsCurrentReportScreenActive()
        {
            if (s_activeBhv == null || !s_activeBhv.gameObject.activeInHierarchy || !ScreenStackBhv.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topItem = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            return topItem != null && topItem.m_screenObj == s_activeBhv.gameObject;
        }
        private static bool IsKeyboardMode()
        {
            return InputSystemBhv.HasInstance(false) &&
                   InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard;
        }
        /// <summary>
        /// True when candidate is ancestorCandidate or lies anywhere beneath it, and false when
        /// either is null.
        /// </summary>
        private static bool IsOrHasParent(GameObject candidate, GameObject ancestorCandidate)
        {
            return candidate != null
                   && ancestorCandidate != null
                   && (candidate == ancestorCandidate || candidate.transform.IsChildOf(ancestorCandidate.transform));
        }
        /// <summary>
        /// Builds a root-first path by prepending each parent's name. For example, a button under
        /// Screen under Canvas becomes Canvas, Screen and the button, joined by the separator.
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                return Loc.NA;
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + Loc.ControlPathSeparator + path;
                parent = parent.parent;
            }

            return path;
        }
        /// <summary>
        /// Logs every failure but speaks only the first per tracked report.
        /// </summary>
        private static void FailNavigation(string reason)
        {
            ModLog.LogWarning2(Loc.ReportNavigationFailure + reason);
            if (s_navigationFailureReported)
            {
                return;
            }

            s_navigationFailureReported = true;
            ScreenReaderService.Say(Loc.Get(Loc.ReportBuildFailed));
        }
        /// <summary>
        /// Listeners and navigation are undone while s_activeBhv still refers to the screen,
        /// because RemoveSelectionGuards needs it to reach the controls. The pre-build capture
        /// fields are left untouched.
        /// </summary>
        private static void ClearTrackedReportState()
        {
            RemoveSelectionGuards();
            RestorePointerOnlyNavigation();
            s_activeBhv = null;
            s_backButton = null;
            s_captureScreenshotButton = null;
            s_savedSelectable = null;
            s_savedScreen = null;
            s_reportNavigationRepaired = false;
            s_reportSubmitting = false;
            s_reportSubmitCompleted = false;
            s_announcementsSuppressed = false;
            s_internalFocusRepairInProgress = false;
            s_navigationFailureReported = false;
            s_lastPublicProgressText = string.Empty;
        }
    }
}

/*
 * Tracks the one confirmation dialog on screen so its buttons can be focused, toggled and labelled
 * for speech. A dialog becomes known through two calls, RegisterDialog and OpenDialog, and focus
 * moves to the first active button only once both name the same instance, whichever comes second.
 * Button objects are read from private fields by reflection, and the current choice is kept in
 * _lastOption, which navigation and key-event logging share. HandleAction calls the dialog's own
 * input handler itself while the decline button holds focus and returns false. CloseDialog resets
 * all shared state.
 */
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using KingdomAccessibility;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AltarAccessibility
{
    internal static class ConfirmationDialogTracker
    {
        /// <summary>
        /// Reflection handles are resolved once and may be null; ResolveButtonGameObject and
        /// HandleAction check for that before use.
        /// </summary>
        private static readonly FieldInfo ConfirmButtonField = AccessTools.Field(typeof(ConfirmationDialogBhv), Loc.Log.LOG_CONFIRM_BUTTON);
        private static readonly FieldInfo DeclineButtonField = AccessTools.Field(typeof(ConfirmationDialogBhv), Loc.Log.LOG_DECLINE_BUTTON);
        private static readonly MethodInfo HandleButtonInputMethod = AccessTools.Method(typeof(ConfirmationDialogBhv), Loc.Log.LOG_HANDLE_BUTTON_INPUT);

        /// <summary>
        /// Set by OpenDialog, while _announcedDialog is set by RegisterDialog. HasActiveDialog is
        /// true if either is set, but focus is captured only when both refer to the same instance.
        /// </summary>
        private static ConfirmationDialogBhv _activeDialog;
        private static ConfirmationDialogBhv _announcedDialog;
        private static GameObject _confirmButton;
        private static GameObject _declineButton;
        private static string _confirmLabel;
        private static string _declineLabel;
        /// <summary>
        /// The button focus was last moved to; None when no move has succeeded.
        /// </summary>
        private static ConfirmationDialogOption _lastOption = ConfirmationDialogOption.None;
        /// <summary>
        /// True while an input sequence that began with the decline button focused is being
        /// forwarded; only a canceled phase clears it.
        /// </summary>
        private static bool _gamepadConfirmHeld;
        /// <summary>
        /// Keeps the navigation failure message from being spoken more than once per held input;
        /// the error is still logged every time.
        /// </summary>
        private static bool _gamepadConfirmNavigationWarningShown;

        public static bool HasActiveDialog
        {
            get { return _activeDialog != null || _announcedDialog != null; }
        }

        public static void RegisterDialog(ConfirmationDialogBhv instance)
        {
            if (instance == null)
            {
                ModLog.LogNotice(Loc.Log.TRACK_SKIPPED_NULL);
                return;
            }

            _announcedDialog = instance;
            // The inventory right slot is cleared before the dialog takes focus; CloseDialog later
            // returns focus to the inventory default.
            InventoryNavigator.ClearRightSlot();
            CaptureState(Loc.Log.DIALOG_REGISTERED);
        }

        public static void OpenDialog(ConfirmationDialogBhv instance, string title, string description)
        {
            if (instance == null)
            {
                ModLog.LogNotice(Loc.Log.OPEN_SKIPPED_NULL);
                return;
            }

            // Without an event system the dialog is not tracked at all, so neither buttons nor
            // labels are stored.
            if (EventSystem.current == null)
            {
                ModLog.LogNotice(Loc.Log.TRACK_SKIPPED_NO_EVENT_SYSTEM);
                return;
            }

            _activeDialog = instance;
            _confirmButton = ResolveButtonGameObject(instance, ConfirmButtonField, Loc.Log.LOG_CONFIRM_BUTTON);
            _declineButton = ResolveButtonGameObject(instance, DeclineButtonField, Loc.Log.LOG_DECLINE_BUTTON);
            // TryGetLabel returns these two sanitized strings for the confirm and decline buttons
            // respectively.
            _confirmLabel = TextSanitizer.ForLog(title);
            _declineLabel = TextSanitizer.ForLog(description);

            CaptureState(Loc.Keys.DIALOG_APPEARED);
        }

        /// <summary>
        /// Compares the target, or any of its ancestors, against each stored button, confirm first;
        /// a match whose stored label is blank gives false.
        /// </summary>
        public static bool TryGetLabel(GameObject target, out string label)
        {
            label = string.Empty;
            if (target == null || _activeDialog == null)
            {
                return false;
            }

            if (IsObjectOrChild(target, _confirmButton) && !string.IsNullOrWhiteSpace(_confirmLabel))
            {
                label = _confirmLabel;
                return true;
            }

            if (IsObjectOrChild(target, _declineButton) && !string.IsNullOrWhiteSpace(_declineLabel))
            {
                label = _declineLabel;
                return true;
            }

            return false;
        }

        public static bool HandleAction(ConfirmationDialogBhv instance, string buttonName, InputActionDelegateValues values)
        {
            // Returns true for an untracked dialog or when the active device is not keyboard and
            // mouse, leaving the input alone.
            if (instance == null || instance != _activeDialog)
            {
                return true;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARDMOUSE)
            {
                return true;
            }

            // The held decision is made once, on the started phase: only if the decline button is
            // active and focus is on it or a child. Later performed and canceled phases of the
            // same input reuse that decision.
            if (values.m_started)
            {
                _gamepadConfirmNavigationWarningShown = false;
                var current = EventSystem.current == null
                    ? null
                    : EventSystem.current.currentSelectedGameObject;
                _gamepadConfirmHeld = IsButtonActive(_declineButton)
                                      && IsObjectOrChild(current, _declineButton);
            }

            if (!_gamepadConfirmHeld)
            {
                return true;
            }

            // The missing-method path and the failed-invoke path both still release on cancel and
            // return false, so the held state ends with the input.
            if (HandleButtonInputMethod == null)
            {
                WarnGamepadConfirmNavigation(Loc.Log.LOG_MT_HANDLE_BUTTON_INPUT_MISSING);
                ReleaseGamepadConfirmInput(values);
                return false;
            }

            try
            {
                HandleButtonInputMethod.Invoke(instance, new object[] { buttonName, values });
                ModLog.LogNotice(string.Format(Loc.Log.HANDLE_BUTTON_INPUT_INVOKED, values.m_started, values.m_performed, values.m_canceled));
            }
            catch (Exception ex)
            {
                WarnGamepadConfirmNavigation(string.Format(Loc.Log.GAMEPAD_CONFIRM_INVOKE_FAILED, ex));
            }

            ReleaseGamepadConfirmInput(values);
            return false;
        }

        private static void CaptureState(string announcementKey)
        {
            // Proceeds only when OpenDialog and RegisterDialog have both named the same instance.
            // The first of the two calls logs a skip; the second sets focus.
            if (_activeDialog == null || _activeDialog != _announcedDialog)
            {
                ModLog.LogNotice(string.Format(Loc.Log.CAPTURE_STATE_SKIPPED, announcementKey, _activeDialog != null, _announcedDialog != null));
                return;
            }

            // Confirm is preferred. If neither button is active the option is None, the selection
            // move fails, and _lastOption stays None.
            var option = DialogFocusResolver.ResolveInitial(IsButtonActive(_confirmButton), IsButtonActive(_declineButton));
            if (TryMoveEventSystemSelection(option, announcementKey))
            {
                _lastOption = option;
                return;
            }

            _lastOption = ConfirmationDialogOption.None;
        }

        public static void CloseDialog(ConfirmationDialogBhv instance)
        {
            // A close for any other dialog is ignored, so a stale close cannot wipe the state of a
            // newer dialog.
            if (instance != _activeDialog && instance != _announcedDialog)
            {
                return;
            }

            _activeDialog = null;
            _announcedDialog = null;
            _confirmButton = null;
            _declineButton = null;
            _confirmLabel = string.Empty;
            _declineLabel = string.Empty;
            _lastOption = ConfirmationDialogOption.None;
            _gamepadConfirmHeld = false;
            _gamepadConfirmNavigationWarningShown = false;
            InventoryNavigator.FocusInventoryDefault();
            ModLog.LogNotice(Loc.Log.DIALOG_CLOSED);
        }

        public static bool HandleKeyEvent(Event e)
        {
            if (e == null || e.type != EventType.KeyDown)
            {
                return false;
            }

            if (_activeDialog == null)
            {
                return false;
            }

            // While a dialog is open, every key-down is logged with the current focus state before
            // the key is filtered.
            ModLog.LogNotice(KeyEventLogFormatter.FormatKeyEvent(e.keyCode.ToString(), e.rawType.ToString(), _lastOption, IsButtonActive(_confirmButton), IsButtonActive(_declineButton), GetCurrentSelectedName()));

            if (!IsDirectionalKey(e.keyCode))
            {
                return false;
            }

            // The event is consumed with Use only when focus actually moved; otherwise other
            // handlers still see it.
            var consumed = HandleNavigation(e.keyCode.ToString());
            if (consumed)
            {
                e.Use();
            }

            return consumed;
        }

        /// <summary>
        /// The key only labels log messages and its direction is irrelevant: with both buttons
        /// active, each call flips between them. For example, from Confirm with only decline
        /// active, the first press moves to Decline. A second press resolves to Decline again,
        /// which equals the current option, so it returns false.
        /// </summary>
        public static bool HandleNavigation(string key)
        {
            if (_activeDialog == null)
            {
                return false;
            }

            var target = DialogFocusResolver.ResolveNext(
                _lastOption,
                IsButtonActive(_confirmButton),
                IsButtonActive(_declineButton));
            if (target == _lastOption)
            {
                return false;
            }

            var selected = TryMoveEventSystemSelection(target, key);
            if (!selected)
            {
                return false;
            }

            _lastOption = target;
            return true;
        }

        private static bool TryMoveEventSystemSelection(ConfirmationDialogOption option, string sourceKey)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogNotice(Loc.Log.MOVE_ABORTED_NO_EVENT_SYSTEM + sourceKey + Loc.Log.MOVE_ABORTED_NO_EVENT_SYSTEM_TAIL);
                return false;
            }

            var target = ResolveSelectionTarget(option);
            // This check also covers option None, because ResolveSelectionTarget returns null for
            // it.
            if (!IsButtonActive(target))
            {
                ModLog.LogNotice(string.Format(Loc.Log.MOVE_ABORTED_TARGET_UNAVAILABLE, sourceKey, option));
                return false;
            }

            ModLog.LogNotice(string.Format(Loc.Log.MOVE_SETTING_SELECTED, target.name, sourceKey, option));
            eventSystem.SetSelectedGameObject(target);
            return true;
        }

        private static GameObject ResolveSelectionTarget(ConfirmationDialogOption option)
        {
            if (option == ConfirmationDialogOption.Confirm)
            {
                return _confirmButton;
            }

            if (option == ConfirmationDialogOption.Decline)
            {
                return _declineButton;
            }

            return null;
        }

        private static GameObject ResolveButtonGameObject(ConfirmationDialogBhv instance, FieldInfo field, string label)
        {
            if (field == null)
            {
                ModLog.LogWarning2(Loc.Log.FIELD_LOOKUP_FAILED + label);
                return null;
            }

            // A field holding some other type becomes null through the as cast and is logged the
            // same way as an unset field.
            var value = field.GetValue(instance) as GameObject;
            if (value == null)
            {
                ModLog.LogWarning2(Loc.Log.FIELD_NULL + label);
            }

            return value;
        }

        private static bool IsButtonActive(GameObject button)
        {
            return button != null && button.activeInHierarchy;
        }

        private static void ReleaseGamepadConfirmInput(InputActionDelegateValues values)
        {
            // Only the canceled phase ends the held sequence; started and performed phases leave
            // it set.
            if (!values.m_canceled)
            {
                return;
            }

            _gamepadConfirmHeld = false;
            _gamepadConfirmNavigationWarningShown = false;
        }

        private static void WarnGamepadConfirmNavigation(string context)
        {
            ModLog.LogError2(Loc.Log.GAMEPAD_CONFIRM_SKIPPED + context);
            if (_gamepadConfirmNavigationWarningShown)
            {
                return;
            }

            _gamepadConfirmNavigationWarningShown = true;
            ScreenReaderService.Say(Loc.Get(Loc.Keys.GAMEPAD_CONFIRM_NAVIGATION_FAILED));
        }

        private static bool IsObjectOrChild(GameObject candidate, GameObject root)
        {
            if (candidate == null || root == null)
            {
                return false;
            }

            var candidateTransform = candidate.transform;
            var rootTransform = root.transform;
            // Matches the root itself or any deeper descendant, not only direct children.
            return candidateTransform == rootTransform || candidateTransform.IsChildOf(rootTransform);
        }

        /// <summary>
        /// The arrow keys are left out: they already reach HandleNavigation through the dialog's
        /// arrow hotkeys, and handling them here as well would move focus twice per press.
        /// </summary>
        private static bool IsDirectionalKey(KeyCode key)
        {
            return key == KeyCode.W ||
                   key == KeyCode.A ||
                   key == KeyCode.S ||
                   key == KeyCode.D;
        }

        /// <summary>
        /// Used only for the key-event log line.
        /// </summary>
        private static string GetCurrentSelectedName()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return "none";
            }

            var selected = eventSystem.currentSelectedGameObject;
            return selected == null ? Loc.Log.NULL_VALUE : selected.name;
        }
    }
}

/*
 * Adds a keyboard Backspace binding to the game's pause action, and lets a running key-rebind
 * prompt be cancelled with Backspace instead of capturing that key. BindAction adds a binding
 * tagged by name and remembers the action in s_bindTarget. ReleaseTrackedAction, or a later bind
 * to a different action, erases only bindings with that tag, so existing bindings on the action
 * are left alone. HookRebindOperation reads the rebind behaviour's private operation by reflection
 * and installs CancelIfHeldKeyboardBackspace as its potential-match callback. Failures are caught
 * and reported through Warn instead of being thrown.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using UnityEngine.InputSystem;
using HarmonyLib;

namespace Diagnostics
{
    internal static class BackspaceEscapeBinding
    {
        private const string ActionName = "PauseMenu";
        private const string ActionMapName = "Default";
        private const string ControlScheme = "Keyboard&Mouse";
        private const string BindingGroup = "Dd2Accessibility.KeyboardBackspaceEscapeParity";
        private const string BackspaceBindingPath = "<Keyboard>/backspace";

        private static readonly FieldInfo s_rebindingOperationField =
            AccessTools.Field(typeof(RebindInputActionBhv), "m_currentRebindingOperation");

        /// <summary>
        /// The action that currently carries the tagged binding, or null; ReleaseTrackedAction and
        /// a bind to another action clean this one up.
        /// </summary>
        private static InputAction s_bindTarget;

        internal static void BindToInputSystem()
        {
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.Parity_InputSystemUnavailable());
                return;
            }

            BindAction(SingletonMonoBehaviour<InputSystemBhv>.Instance);
        }

        internal static void BindAction(InputSystemBhv inputSystem)
        {
            if (inputSystem == null)
            {
                Warn(StringTable.Parity_InputSystemBehaviorMissing());
                return;
            }

            InputAction action = null;
            try
            {
                action = inputSystem.GetInputAction(ActionName);
                if (action == null)
                {
                    Warn(StringTable.Parity_PauseActionMissing());
                    return;
                }

                InputActionMap actionMap = action.actionMap;
                // The binding is added only when the action sits in the expected map; any other
                // map is reported with its name appended, or with a placeholder when the map is
                // null.
                if (actionMap == null || !string.Equals(actionMap.name, ActionMapName, StringComparison.Ordinal))
                {
                    Warn(StringTable.Parity_UnexpectedActionMap() + (actionMap?.name ?? StringTable.CachedText289()));
                    return;
                }

                // If an earlier call tagged a different action, its tagged bindings are removed
                // first, so at most one action is tracked at a time.
                if (s_bindTarget != null && s_bindTarget != action)
                {
                    RemoveDd2Bindings(s_bindTarget);
                    s_bindTarget = null;
                }

                // The map is disabled for the edit only if it was enabled, and the finally block
                // restores that state even when AddBinding throws.
                bool enabled = actionMap.enabled;
                try
                {
                    if (enabled)
                        actionMap.Disable();

                    // HasPath checks effective paths, so repeated calls add nothing new, and if
                    // Backspace is already bound, by the game or by a user override, no tagged
                    // binding is added at all.
                    if (!HasPath(action, BackspaceBindingPath))
                        action.AddBinding(new InputBinding
                        {
                            name = StringTable.Parity_BindingName(),
                            path = BackspaceBindingPath,
                            groups = ControlScheme
                        });
                }
                finally
                {
                    if (enabled)
                        actionMap.Enable();
                }

                // The action is tracked even when nothing was added; removal then finds no tagged
                // entries and leaves the existing Backspace binding alone.
                s_bindTarget = action;
                ModLog.LogLabeled(StringTable.Parity_KeyboardBackspace(), StringTable.Parity_BackspaceEscape());
            }
            catch (Exception ex)
            {
                // On any failure, tagged bindings on this action are removed without letting a
                // second exception escape, and tracking is dropped if it pointed here.
                if (action != null)
                    RemoveBindingsBestEffort(action);
                if (s_bindTarget == action)
                    s_bindTarget = null;
                Warn(string.Format(StringTable.Parity_KeyboardBackspaceInitFailed(), ex));
            }
        }

        internal static void HookRebindOperation(RebindInputActionBhv behavior)
        {
            if (behavior == null)
            {
                Warn(StringTable.Parity_RebindBehaviorMissing());
                return;
            }
            if (s_rebindingOperationField == null)
            {
                Warn(StringTable.Parity_RebindOperationFieldMissing());
                return;
            }

            try
            {
                // Only a started operation is hooked; a null or not-yet-started one is reported
                // and left as it is.
                InputActionRebindingExtensions.RebindingOperation operation =
                    s_rebindingOperationField.GetValue(behavior) as InputActionRebindingExtensions.RebindingOperation;
                if (operation == null || !operation.started)
                {
                    Warn(StringTable.Parity_NoRebindOperationStarted());
                    return;
                }

                // From here each candidate control is passed to CancelIfHeldKeyboardBackspace,
                // which decides between completing and cancelling.
                operation.OnPotentialMatch(CancelIfHeldKeyboardBackspace);
                ModLog.LogLabeled(StringTable.Parity_KeyboardBackspace(), StringTable.Parity_RebindCancelArmed());
            }
            catch (Exception ex)
            {
                Warn(string.Format(StringTable.Parity_KeyboardBackspaceHookFailed(), ex));
            }
        }

        internal static void ReleaseTrackedAction()
        {
            // Tracking is cleared before removal, so a failed removal leaves no stale target and a
            // second call does nothing.
            InputAction action = s_bindTarget;
            s_bindTarget = null;
            if (action == null)
                return;

            try
            {
                RemoveDd2Bindings(action);
                ModLog.LogLabeled(StringTable.Parity_KeyboardBackspace(), StringTable.Parity_OriginalKeyboard());
            }
            catch (Exception ex)
            {
                Warn(string.Format(StringTable.Parity_KeyboardBackspaceRestoreFailed(), ex));
            }
        }

        private static bool HasPath(InputAction action, string path)
        {
            // effectivePath reflects any override, and the comparison ignores case, so
            // "<Keyboard>/Backspace" also counts as present.
            foreach (InputBinding binding in action.bindings)
            {
                if (string.Equals(binding.effectivePath, path, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static void RemoveDd2Bindings(InputAction action)
        {
            InputActionMap actionMap = action.actionMap;
            // This throws instead of warning; every caller catches it and reports through its own
            // message.
            if (actionMap == null)
                throw new InvalidOperationException(StringTable.Parity_PauseActionHasNoActionMap());

            bool enabled = actionMap.enabled;
            try
            {
                if (enabled)
                    actionMap.Disable();

                // Erasing shifts later bindings down, so walking from the last index keeps the
                // remaining indices valid; with tags at 2 and 4, erasing 4 first leaves 2
                // unchanged.
                for (int i = action.bindings.Count - 1; i >= 0; i--)
                {
                    if (string.Equals(action.bindings[i].name, StringTable.Parity_BindingName(), StringComparison.Ordinal))
                        action.ChangeBinding(i).Erase();
                }
            }
            finally
            {
                if (enabled)
                    actionMap.Enable();
            }
        }

        /// <summary>
        /// Used on BindAction's failure path, so a cleanup error is only logged, and Warn reports
        /// the original failure.
        /// </summary>
        private static void RemoveBindingsBestEffort(InputAction action)
        {
            try
            {
                RemoveDd2Bindings(action);
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.Parity_KeyboardBackspaceCleanupFailed(), ex));
            }
        }

        private static void CancelIfHeldKeyboardBackspace(InputActionRebindingExtensions.RebindingOperation operation)
        {
            if (operation == null)
            {
                Warn(StringTable.Parity_NoRebindOperationInProgress());
                return;
            }

            InputControl selected = operation.selectedControl;
            // Any key other than Backspace completes the rebinding as normal, since setting this
            // callback turns off automatic completion.
            if (selected == null || !InputControlPath.Matches(BackspaceBindingPath, selected))
            {
                operation.Complete();
                return;
            }

            // Backspace matched: cancelling ends the prompt without applying any binding, and a
            // failure here is warned about instead of being thrown.
            try
            {
                ModLog.LogLabeled(StringTable.Parity_KeyboardBackspace(), StringTable.Parity_PauseMenu());
                operation.Cancel();
            }
            catch (Exception ex)
            {
                Warn(string.Format(StringTable.Parity_KeyboardBackspaceCancelFailed(), ex));
            }
        }

        /// <summary>
        /// Each warning goes to the error log with this class's prefix, and the screen reader
        /// speaks one fixed localized message whatever the detail.
        /// </summary>
        private static void Warn(string warning)
        {
            ModLog.LogError2(StringTable.Parity_Prefix() + warning);
            ScreenReaderService.Say(Loc.Get(StringTable.Parity_DefaultWarning()));
        }
    }
}

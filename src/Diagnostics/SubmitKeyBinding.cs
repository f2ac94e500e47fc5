/*
 * Adds main Enter and numpad Enter bindings to the game's Submit action and, through
 * ConsumeSubmit, stops that action from propagating when Enter is pressed during text entry.
 * BindAction tags the added bindings by name and tracks the action in s_bindTarget.
 * ReleaseTrackedAction, or a later bind to another action, erases only bindings with that tag.
 * ConsumeSubmit acts only on the tracked action, so it does nothing before BindAction succeeds or
 * after release. Errors are caught and reported through Warn, which logs them and speaks a fixed
 * warning.
 */
using System;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using UnityEngine;
using UnityEngine.InputSystem;
using HarmonyLib;

namespace Diagnostics
{
    internal static class SubmitKeyBinding
    {
        private const string ActionName = "Submit";
        private const string ActionMapName = "Default";
        private const string ControlScheme = "Keyboard&Mouse";
        private const string BindingGroup = "Dd2Accessibility.KeyboardSubmitParity";
        private const string MainEnterPath = "<Keyboard>/enter";
        private const string NumpadEnterPath = "<Keyboard>/numpadEnter";

        /// <summary>
        /// Each path is checked and added on its own, so an action already bound to main Enter
        /// still gains a tagged numpad Enter binding, and the other way round.
        /// </summary>
        private static readonly string[] BindingPaths =
        {
            MainEnterPath,
            NumpadEnterPath
        };

        /// <summary>
        /// The tracked action, which ConsumeSubmit compares against by reference.
        /// </summary>
        private static InputAction s_bindTarget;

        internal static void BindToInputSystem()
        {
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.Parity_SubmitInputSystemUnavailable());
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
                    Warn(StringTable.Parity_SubmitActionMissing());
                    return;
                }

                InputActionMap actionMap = action.actionMap;
                if (actionMap == null || !string.Equals(actionMap.name, ActionMapName, StringComparison.Ordinal))
                {
                    Warn(StringTable.Parity_SubmitUnexpectedActionMap() + (actionMap?.name ?? StringTable.CachedText289()));
                    return;
                }

                // Switching to a different action first strips the old action's tagged bindings,
                // so at most one action is tracked.
                if (s_bindTarget != null && s_bindTarget != action)
                {
                    RemoveDd2Bindings(s_bindTarget);
                    s_bindTarget = null;
                }

                // Bindings are added with the map disabled, and the finally block re-enables the
                // map only if it was enabled on entry, even after an exception.
                bool enabled = actionMap.enabled;
                try
                {
                    if (enabled)
                        actionMap.Disable();

                    foreach (string path in BindingPaths)
                    {
                        if (!HasPath(action, path))
                            action.AddBinding(new InputBinding
                            {
                                name = StringTable.Parity_SubmitBindingName(),
                                path = path,
                                groups = ControlScheme
                            });
                    }
                }
                finally
                {
                    if (enabled)
                        actionMap.Enable();
                }

                s_bindTarget = action;
                ModLog.LogLabeled(StringTable.Parity_KeyboardSubmit(), StringTable.Parity_DualKeyConfirm());
            }
            catch (Exception ex)
            {
                // A partial add, such as main Enter added and then numpad Enter failing, is undone
                // by name, and tracking is dropped if it pointed at this action.
                if (action != null)
                    RemoveBindingsBestEffort(action);
                if (s_bindTarget == action)
                    s_bindTarget = null;
                Warn(string.Format(StringTable.Parity_KeyboardSubmitInitFailed(), ex));
            }
        }

        /// <summary>
        /// Clears shouldPropagate only when every condition holds: it was still true, the action is
        /// the tracked one, the active control is main or numpad Enter, and text entry is active.
        /// Numpad Enter in a focused input field is therefore stopped, while Enter on a plain menu,
        /// or any other key, passes through.
        /// </summary>
        internal static void ConsumeSubmit(InputAction action, ref bool shouldPropagate)
        {
            if (!shouldPropagate || action != s_bindTarget)
                return;

            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
                return;

            // activeControl is the control that drove the action, so a gamepad or mouse submit
            // fails both comparisons and returns here.
            InputControl control = action.activeControl;
            if (control != keyboard.enterKey && control != keyboard.numpadEnterKey)
                return;

            if (!IsTextEntryActive())
                return;

            shouldPropagate = false;
            ModLog.LogLabeled(StringTable.Parity_KeyboardSubmit(), StringTable.Parity_MenuConfirm());
        }

        internal static void ReleaseTrackedAction()
        {
            // The target is cleared before erasing, so ConsumeSubmit stops acting at once and a
            // failed erase leaves no stale target.
            InputAction action = s_bindTarget;
            s_bindTarget = null;
            if (action == null)
                return;

            try
            {
                RemoveDd2Bindings(action);
                ModLog.LogLabeled(StringTable.Parity_KeyboardSubmit(), StringTable.Parity_SubmitOriginalKeyboard());
            }
            catch (Exception ex)
            {
                Warn(string.Format(StringTable.Parity_KeyboardSubmitRestoreFailed(), ex));
            }
        }

        private static bool HasPath(InputAction action, string path)
        {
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
            if (actionMap == null)
                throw new InvalidOperationException(StringTable.Parity_SubmitActionHasNoActionMap());

            bool enabled = actionMap.enabled;
            try
            {
                if (enabled)
                    actionMap.Disable();

                // Walks backward because each Erase shifts later indices down; with tags at 3 and
                // 5, erasing 5 first leaves 3 valid.
                for (int i = action.bindings.Count - 1; i >= 0; i--)
                {
                    if (string.Equals(action.bindings[i].name, StringTable.Parity_SubmitBindingName(), StringComparison.Ordinal))
                        action.ChangeBinding(i).Erase();
                }
            }
            finally
            {
                if (enabled)
                    actionMap.Enable();
            }
        }

        private static void RemoveBindingsBestEffort(InputAction action)
        {
            try
            {
                RemoveDd2Bindings(action);
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.Parity_KeyboardSubmitCleanupFailed(), ex));
            }
        }

        /// <summary>
        /// Text entry counts as active if the game's common UI reports text input, the platform
        /// virtual keyboard is shown, or an input field holds focus; these are checked in that
        /// order and the first true one returns.
        /// </summary>
        private static bool IsTextEntryActive()
        {
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
                    && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInputtingText)
                return true;

            if (Assets.Code.Platform.PlatformMgr.Instance.VirtualKeyboardActive)
                return true;

            return TextInputFocus.IsTextFieldFocused();
        }

        private static void Warn(string warning)
        {
            ModLog.LogError2(StringTable.Parity_SubmitPrefix() + warning);
            ScreenReaderService.Say(Loc.Get(StringTable.Parity_DefaultWarning()));
        }
    }
}

/*
 * Decides whether an input event should be marked handled in combat with keyboard and mouse.
 * BeginCapture opens a window, RecordInput notes any press inside it, and EndCapture sets handled
 * only if a press was recorded. Begin and End both reset the recorded flag, so the three calls
 * must run in that order for each event.
 */
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;

namespace AltarAccessibility
{
    internal static class CombatInputGuard
    {
        private static bool _capturing;
        private static bool _inputRecorded;

        public static bool BeginCapture(bool enabled)
        {
            var capturing = enabled &&
                            GameModeMgr.CurrentMode == GameModeType.COMBAT &&
                            SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KEYBOARDMOUSE;
            _capturing = capturing;
            _inputRecorded = false;
            return capturing;
        }

        public static void RecordInput(bool pressed)
        {
            if (_capturing && pressed)
            {
                _inputRecorded = true;
            }
        }

        /// <summary>
        /// handled is only ever set to true here, never cleared, so a true value from the caller
        /// survives.
        /// </summary>
        public static void EndCapture(bool enabled, ref bool handled)
        {
            var suppress = enabled && _capturing && _inputRecorded;
            _capturing = false;
            _inputRecorded = false;
            if (!suppress)
            {
                return;
            }

            handled = true;
            ModLog.LogLabeled(Loc.Log.COMBAT_INPUT_GUARD_LABEL, Loc.Log.COMBAT_INPUT_GUARD_HANDLED);
        }
    }
}

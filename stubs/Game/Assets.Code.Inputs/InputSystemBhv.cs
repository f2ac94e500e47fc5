// Stand-in for the game's input system behaviour and its delegate types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using Assets.Code.Utils;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Handler for a named input action.
    /// </summary>
    public delegate void InputActionDelegate(string actionName, InputActionDelegateValues values);

    /// <summary>
    /// Phase flags, value and device name handed to input action listeners.
    /// </summary>
    public struct InputActionDelegateValues
    {
        public bool m_performed;
        public bool m_canceled;
        public bool m_started;
        public float m_inputValue;
        public string m_deviceName;

        public InputActionDelegateValues(bool performed, bool canceled, bool started, float inputValue, string deviceName)
        {
            m_performed = performed;
            m_canceled = canceled;
            m_started = started;
            m_inputValue = inputValue;
            m_deviceName = deviceName;
        }
    }

    /// <summary>
    /// Stand-in for the game's input system: the active device, the input focus, the named
    /// actions and the listeners per action name.
    /// </summary>
    public class InputSystemBhv : SingletonMonoBehaviour<InputSystemBhv>
    {
        /// <summary>
        /// Input devices. The add-on spells them many ways; each spelling is an alias of the
        /// keyboard-and-mouse device or of the gamepad.
        /// </summary>
        public enum InputDevice
        {
            KEYBOARD_MOUSE,
            KeyboardMouse = KEYBOARD_MOUSE,
            KEYBOARDMOUSE = KEYBOARD_MOUSE,
            Keyboard_Mouse = KEYBOARD_MOUSE,
            KeyboardAndMouse = KEYBOARD_MOUSE,
            KEYBOARD_AND_MOUSE = KEYBOARD_MOUSE,
            KEYBOARD = KEYBOARD_MOUSE,
            Keyboard = KEYBOARD_MOUSE,
            MOUSE = KEYBOARD_MOUSE,
            Mouse = KEYBOARD_MOUSE,
            KEY_BINDS = KEYBOARD_MOUSE,
            GAMEPAD,
            Gamepad = GAMEPAD,
            CONTROLLER = GAMEPAD,
            Controller = GAMEPAD
        }

        /// <summary>
        /// Which part of the interface currently takes input.
        /// </summary>
        public enum InputFocus
        {
            None,
            ListHospitalJobChange
        }

        private static readonly Dictionary<string, List<InputActionDelegate>> s_listeners = new Dictionary<string, List<InputActionDelegate>>();

        public readonly Dictionary<string, InputAction> m_inputActions = new Dictionary<string, InputAction>();
        public readonly Dictionary<string, Vector2> m_axisValues = new Dictionary<string, Vector2>();
        private InputSourceBase m_inputSource;

        public InputDevice ActiveInputDevice { get; set; }
        public InputFocus Focus { get; set; }

        public static void AddListener(string actionName, InputActionDelegate listener)
        {
            if (!s_listeners.TryGetValue(actionName, out List<InputActionDelegate> listeners))
            {
                listeners = new List<InputActionDelegate>();
                s_listeners.Add(actionName, listeners);
            }

            listeners.Add(listener);
        }

        public static void RemoveListener(string actionName, InputActionDelegate listener)
        {
            if (s_listeners.TryGetValue(actionName, out List<InputActionDelegate> listeners))
            {
                listeners.Remove(listener);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(InputSourceBase inputSource)
        {
            m_inputSource = inputSource;
        }

        public InputAction GetInputAction(string actionName)
        {
            return actionName != null && m_inputActions.TryGetValue(actionName, out InputAction action) ? action : null;
        }

        public Vector2 Get2DAxis(string actionName)
        {
            return actionName != null && m_axisValues.TryGetValue(actionName, out Vector2 axis) ? axis : default;
        }
    }
}

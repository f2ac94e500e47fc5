// Stand-in for Unity's Input System (UnityEngine.InputSystem): actions, bindings, maps, the keyboard, rebinding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    /// <summary>A control on a device, named as in binding paths ("f2", "enter", "leftShift").</summary>
    public class InputControl
    {
        public string name { get; internal set; }

        public InputDevice device { get; internal set; }
    }

    public class InputDevice : InputControl
    {
    }

    /// <summary>
    /// The keyboard. Tests and the start press keys with <see cref="Press"/>; the other members read the key state.
    /// </summary>
    public class Keyboard : InputDevice
    {
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        public Keyboard()
        {
            name = "Keyboard";
        }

        public static Keyboard current { get; set; } = new Keyboard();

        /// <summary>The key control of a binding-path key name (case and spaces ignored).</summary>
        public KeyControl this[string key]
        {
            get
            {
                string id = KeyId(key);
                if (!keys.TryGetValue(id, out KeyControl control))
                {
                    keys[id] = control = new KeyControl { name = key.Replace(" ", string.Empty), device = this };
                }

                return control;
            }
        }

        public KeyControl enterKey => this["enter"];

        public KeyControl numpadEnterKey => this["numpadEnter"];

        public KeyControl leftShiftKey => this["leftShift"];

        public KeyControl rightShiftKey => this["rightShift"];

        public KeyControl leftCtrlKey => this["leftCtrl"];

        public KeyControl rightCtrlKey => this["rightCtrl"];

        public KeyControl leftAltKey => this["leftAlt"];

        public KeyControl rightAltKey => this["rightAlt"];

        internal static string KeyId(string key) => key.Replace(" ", string.Empty).ToLowerInvariant();

        /// <summary>
        /// Presses and releases one key on <see cref="current"/>, as one physical key press: <paramref name="keys"/> is
        /// "Mod+...+Key" with the modifiers Shift, Ctrl, Alt (e.g. "Shift+F2", "Ctrl+Shift+Page Down", "Enter") or a path
        /// like "&lt;Keyboard&gt;/f2". The modifiers (left keys) are held for the whole call. In order:
        /// every enabled InputAction with a matching binding gets started and performed (with a "hold" interaction,
        /// performed only when <paramref name="holdSeconds"/> reaches its duration) while the key is down; a started
        /// rebinding operation is offered the key; arrow keys send a move to the EventSystem's selected object; the
        /// key goes up and the actions get canceled; then OnGUI sees the KeyDown as an IMGUI <see cref="Event"/>.
        /// A binding matches when its key is this key and, for the "Mod+Key" form, its modifiers are all held.
        /// Returns how many actions fired performed.
        /// </summary>
        public static int Press(string keys, float holdSeconds = 0f)
        {
            Keyboard keyboard = current;
            (string key, string[] mods) = ParseBinding(keys);
            KeyControl[] held = mods.Select(m => keyboard["left" + m]).ToArray();
            KeyControl control = keyboard[key];
            foreach (KeyControl m in held)
            {
                m.Set(true);
            }

            int performed = 0;
            try
            {
                control.Set(true);
                InputAction[] matched = InputAction.All.Where(a => a.enabled && a.Matches(key, mods)).ToArray();
                foreach (InputAction action in matched)
                {
                    performed += action.Press(control, holdSeconds) ? 1 : 0;
                }

                foreach (InputActionRebindingExtensions.RebindingOperation op in InputActionRebindingExtensions.RebindingOperation.Started.ToArray())
                {
                    op.Offer(control);
                }

                if (EventSystem.current != null && key.EndsWith("Arrow", StringComparison.OrdinalIgnoreCase) &&
                    Enum.TryParse(key.Substring(0, key.Length - 5), true, out MoveDirection dir))
                {
                    EventSystem.current.SendMove(dir);
                }

                control.Set(false);
                foreach (InputAction action in matched)
                {
                    action.Release();
                }

                KeyCode code = KeyId(key) switch
                {
                    "enter" => KeyCode.Return,
                    "numpadenter" => KeyCode.KeypadEnter,
                    string id => Enum.GetValues<KeyCode>().FirstOrDefault(c => c.ToString().ToLowerInvariant() == id)
                };
                if (code != KeyCode.None)
                {
                    EventModifiers eventMods = (mods.Contains("Shift") ? EventModifiers.Shift : 0) |
                        (mods.Contains("Ctrl") ? EventModifiers.Control : 0) | (mods.Contains("Alt") ? EventModifiers.Alt : 0);
                    Event.SendKey(code, eventMods);
                }
            }
            finally
            {
                control.Set(false);
                foreach (KeyControl m in held)
                {
                    m.Set(false);
                }
            }

            return performed;
        }

        /// <summary>Splits "Ctrl+Shift+Page Down" or "&lt;Keyboard&gt;/pageDown" into the key and the modifier names.</summary>
        internal static (string key, string[] mods) ParseBinding(string binding)
        {
            if (binding.StartsWith("<"))
            {
                return binding.StartsWith("<Keyboard>/", StringComparison.OrdinalIgnoreCase)
                    ? (binding.Substring("<Keyboard>/".Length), new string[0])
                    : (null, new string[0]);
            }

            string[] parts = binding.Split('+').Select(p => p.Trim()).ToArray();
            string[] mods = parts.Take(parts.Length - 1)
                .Select(m => m.Equals("Control", StringComparison.OrdinalIgnoreCase) ? "Ctrl" : char.ToUpperInvariant(m[0]) + m.Substring(1).ToLowerInvariant())
                .ToArray();
            return (parts[parts.Length - 1], mods);
        }
    }

    /// <summary>Matches control paths of the form "&lt;Keyboard&gt;/key".</summary>
    public static class InputControlPath
    {
        public static bool Matches(string expected, InputControl control)
        {
            (string key, _) = Keyboard.ParseBinding(expected);
            return control?.device is Keyboard && key != null && Keyboard.KeyId(key) == Keyboard.KeyId(control.name);
        }
    }

    /// <summary>One binding of an action: a control path, a name and the control-scheme groups.</summary>
    public struct InputBinding
    {
        public string name { get; set; }

        public string path { get; set; }

        public string interactions { get; set; }

        public string groups { get; set; }

        public string effectivePath => path;
    }

    /// <summary>
    /// A named input action with bindings. <see cref="Keyboard.Press"/> drives its phases and raises
    /// <see cref="started"/>, <see cref="performed"/> and <see cref="canceled"/>.
    /// </summary>
    public class InputAction : IDisposable
    {
        internal static readonly List<InputAction> All = new List<InputAction>();
        internal readonly List<InputBinding> BindingList = new List<InputBinding>();
        private int pressedFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            if (binding != null)
            {
                BindingList.Add(new InputBinding { path = binding });
            }

            All.Add(this);
        }

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        public string name { get; }

        public InputActionType type { get; }

        public string interactions { get; }

        public InputActionMap actionMap { get; internal set; }

        public IReadOnlyList<InputBinding> bindings => BindingList;

        public bool enabled { get; private set; }

        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        /// <summary>The control that last drove the action.</summary>
        public InputControl activeControl { get; private set; }

        public void Enable()
        {
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
        }

        public void Dispose()
        {
            Disable();
            All.Remove(this);
        }

        /// <summary>True when the action was pressed during the current <see cref="Time.frameCount"/>.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WasPressedThisFrame()
        {
            return enabled && pressedFrame == Time.frameCount;
        }

        /// <summary>The key name of the binding (or of every binding, joined by " | ", for -1).</summary>
        public string GetBindingDisplayString(int bindingIndex = -1)
        {
            IEnumerable<InputBinding> shown = bindingIndex < 0 ? BindingList : new[] { BindingList[bindingIndex] };
            return string.Join(" | ", shown.Select(b => b.effectivePath).Where(p => p != null)
                .Select(p => p.StartsWith("<") ? p.Substring(p.IndexOf('/') + 1) : p));
        }

        internal bool Matches(string key, string[] heldMods) => BindingList.Any(b =>
        {
            if (b.effectivePath == null)
            {
                return false;
            }

            (string k, string[] mods) = Keyboard.ParseBinding(b.effectivePath);
            return k != null && Keyboard.KeyId(k) == Keyboard.KeyId(key) && mods.All(heldMods.Contains);
        });

        /// <summary>Key down: started, then performed unless a hold interaction needs longer than holdSeconds.</summary>
        internal bool Press(InputControl control, float holdSeconds)
        {
            activeControl = control;
            pressedFrame = Time.frameCount;
            phase = InputActionPhase.Started;
            Fire(started, new CallbackContext(this, control, InputActionPhase.Started));
            float? hold = HoldDuration();
            if (hold.HasValue && holdSeconds < hold.Value)
            {
                return false;
            }

            phase = InputActionPhase.Performed;
            Fire(performed, new CallbackContext(this, control, InputActionPhase.Performed));
            return true;
        }

        /// <summary>Key up: canceled, back to waiting.</summary>
        internal void Release()
        {
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                phase = InputActionPhase.Waiting;
                Fire(canceled, new CallbackContext(this, activeControl, InputActionPhase.Canceled));
            }
        }

        /// <summary>Calls each callback on its own; an exception is logged and the others still run.</summary>
        private static void Fire(Action<CallbackContext> callbacks, CallbackContext context)
        {
            foreach (Action<CallbackContext> callback in callbacks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    callback(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>The duration of a "hold" interaction (default 0.4 s), or null without one.</summary>
        private float? HoldDuration()
        {
            string spec = interactions ?? string.Empty;
            if (!spec.StartsWith("hold", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            int eq = spec.IndexOf("duration=", StringComparison.OrdinalIgnoreCase);
            return eq < 0 ? 0f : float.Parse(spec.Substring(eq + 9).TrimEnd(')'), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>What a phase callback receives.</summary>
        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase)
            {
                this.action = action;
                this.control = control;
                this.phase = phase;
            }

            public InputAction action { get; }

            public InputControl control { get; }

            public InputActionPhase phase { get; }

            public bool started => phase == InputActionPhase.Started;

            public bool performed => phase == InputActionPhase.Performed;

            public bool canceled => phase == InputActionPhase.Canceled;
        }
    }

    /// <summary>A named group of actions enabled and disabled together.</summary>
    public class InputActionMap
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public bool enabled { get; private set; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string interactions = null)
        {
            var action = new InputAction(name, type, binding, interactions) { actionMap = this };
            actionList.Add(action);
            return action;
        }

        public void Enable()
        {
            enabled = true;
            actionList.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            enabled = false;
            actionList.ForEach(a => a.Disable());
        }
    }

    /// <summary>Binding edits and interactive rebinding.</summary>
    public static class InputActionRebindingExtensions
    {
        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null) =>
            action.AddBinding(new InputBinding { path = path, interactions = interactions, groups = groups });

        public static BindingSyntax AddBinding(this InputAction action, InputBinding binding)
        {
            action.BindingList.Add(binding);
            return new BindingSyntax(action, action.BindingList.Count - 1);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, int index) => new BindingSyntax(action, index);

        /// <summary>Index of the first binding in the group (';'-separated groups) and with the path given; -1 if none.</summary>
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            for (int i = 0; i < action.BindingList.Count; i++)
            {
                InputBinding b = action.BindingList[i];
                if ((group == null || (b.groups ?? string.Empty).Split(';').Contains(group)) &&
                    (path == null || string.Equals(b.path, path, StringComparison.OrdinalIgnoreCase)))
                {
                    return i;
                }
            }

            return -1;
        }

        public readonly struct BindingSyntax
        {
            private readonly InputAction action;
            private readonly int index;

            internal BindingSyntax(InputAction action, int index)
            {
                this.action = action;
                this.index = index;
            }

            public BindingSyntax Erase()
            {
                action.BindingList.RemoveAt(index);
                return this;
            }
        }

        /// <summary>
        /// An interactive rebind: once <see cref="Start"/>ed, the next <see cref="Keyboard.Press"/> becomes its
        /// <see cref="selectedControl"/>. Without an OnPotentialMatch callback the rebind completes; with one, it
        /// stays open until the callback completes or cancels it.
        /// </summary>
        public class RebindingOperation : IDisposable
        {
            internal static readonly List<RebindingOperation> Started = new List<RebindingOperation>();
            private Action<RebindingOperation> potentialMatch;

            public bool started { get; private set; }

            public bool canceled { get; private set; }

            public InputControl selectedControl { get; private set; }

            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback)
            {
                potentialMatch = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                started = true;
                Started.Add(this);
                return this;
            }

            public void Cancel()
            {
                canceled = true;
                started = false;
                Started.Remove(this);
            }

            public void Complete()
            {
                started = false;
                Started.Remove(this);
            }

            public void Dispose() => Cancel();

            internal void Offer(InputControl control)
            {
                selectedControl = control;
                if (potentialMatch == null)
                {
                    Complete();
                }
                else
                {
                    potentialMatch(this);
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button and its pressed state.</summary>
    public class ButtonControl : InputControl
    {
        public bool isPressed { get; private set; }

        internal void Set(bool pressed)
        {
            isPressed = pressed;
        }
    }

    public class KeyControl : ButtonControl
    {
    }
}

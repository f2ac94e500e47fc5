// Stand-in for Unity's UI components (UnityEngine.UI): Selectable and navigation, Button, Toggle, Slider, Dropdown, InputField, Text, Graphic, GridLayoutGroup.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>How a Selectable finds its neighbours.</summary>
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }

        public bool wrapAround { get; set; }

        public Selectable selectOnUp { get; set; }

        public Selectable selectOnDown { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// A control that can be selected and navigated from. Explicit navigation returns the set targets; the other modes
    /// pick the nearest active, interactable Selectable in the move's direction (by transform position).
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        public bool interactable { get; set; } = true;

        /// <summary>
        /// Reads only the interactable flag, unlike Unity, which also returns false when a parent
        /// CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;

        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, navigation.selectOnLeft, -1, 0);

        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, navigation.selectOnRight, 1, 0);

        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, navigation.selectOnUp, 0, 1);

        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, navigation.selectOnDown, 0, -1);

        private Selectable Find(Navigation.Mode axis, Selectable explicitTarget, float dx, float dy)
        {
            Navigation.Mode mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }

            if (mode != Navigation.Mode.Automatic && mode != axis)
            {
                return null;
            }

            // Takes the closest candidate by squared distance between transform positions and
            // ignores wrapAround, unlike Unity, which ranks candidates by the direction's dot
            // product over squared distance, measured from the rect edge, and can wrap around.
            Vector3 from = transform.position;
            return Live.OfType<Selectable>()
                .Where(s => s != this && s.IsActive() && s.IsInteractable() && s.navigation.mode != Navigation.Mode.None)
                .Select(s => (s, d: s.transform.position - from))
                .Where(p => p.d.x * dx + p.d.y * dy > 0)
                .OrderBy(p => p.d.x * p.d.x + p.d.y * p.d.y)
                .Select(p => p.s)
                .FirstOrDefault();
        }

        /// <summary>Follows navigation in the move's direction and selects the target found.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null
            };
            if (target != null && target.IsActive())
            {
                eventData.Use();
                target.Select();
            }
        }

        /// <summary>
        /// Empty here, unlike Unity, where selecting and deselecting update the control's selection
        /// state and its transition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>Makes this the EventSystem's selection.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>An on/off control; setting isOn to a new value raises onValueChanged.</summary>
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    /// <summary>A value control; setting value to a new number raises onValueChanged.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        /// <summary>
        /// Changing minValue or maxValue leaves the current value as it is here, unlike Unity,
        /// which re-applies the value to the new range.
        /// </summary>
        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public bool wholeNumbers { get; set; }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.RoundToInt(value) : value, minValue, maxValue);
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    /// <summary>Something drawn on the UI: colour and its CanvasRenderer.</summary>
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }

    /// <summary>The legacy drop-down; setting value to a new index raises onValueChanged.</summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int index;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => index;
            set
            {
                // Stores any index exactly as given, unlike Unity's Dropdown, which clamps it to
                // the option range and refreshes the caption.
                if (index != value)
                {
                    index = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    /// <summary>The legacy text field.</summary>
    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;

        public bool isFocused { get; set; }

        public void DeactivateInputField() => isFocused = false;
    }

    public class GridLayoutGroup : Behaviour
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }
}

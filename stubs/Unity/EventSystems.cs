// Stand-in for the Unity UI event system (UnityEngine.EventSystems): selection, handler interfaces, event data.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; }

        public bool used { get; private set; }

        public void Use() => used = true;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }

        public Vector2 moveVector { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public enum InputButton
        {
            Left,
            Right,
            Middle
        }
    }

    /// <summary>Base of the UI components.</summary>
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// Tracks the selected object. <see cref="current"/> is the most recently enabled live EventSystem.
    /// Selecting sends OnDeselect to the old object's handlers and OnSelect to the new one's.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();
        private GameObject selectedObject;

        public static EventSystem current
        {
            // The last entry is current and OnEnable moves the system to the end, so the most
            // recently enabled one wins; in Unity the first entry is current and OnEnable appends,
            // so the earliest stays current until assigned.
            get => Systems.Count > 0 ? Systems[Systems.Count - 1] : null;
            set
            {
                // Assigning a system not yet listed adds it here, whereas Unity logs an error and
                // leaves the list unchanged.
                Systems.Remove(value);
                if (value != null)
                {
                    Systems.Add(value);
                }
            }
        }

        public GameObject currentSelectedGameObject => selectedObject;

        public bool alreadySelecting { get; private set; }

        public bool sendNavigationEvents { get; set; } = true;

        protected virtual void OnEnable() => current = this;

        protected virtual void OnDisable() => Systems.Remove(this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call during a selection returns silently here; Unity also returns, but logs
            // an error.
            if (alreadySelecting || selected == selectedObject)
            {
                return;
            }

            alreadySelecting = true;
            GameObject old = selectedObject;
            if (old != null)
            {
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
                {
                    if (!(h is Behaviour b) || b.isActiveAndEnabled)
                    {
                        h.OnDeselect(pointer);
                    }
                }
            }

            selectedObject = selected;
            if (selected != null)
            {
                foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                {
                    if (!(h is Behaviour b) || b.isActiveAndEnabled)
                    {
                        h.OnSelect(pointer);
                    }
                }
            }

            alreadySelecting = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends a move to every active IMoveHandler on the selected object (what arrow keys do when navigation events are on).</summary>
        internal void SendMove(MoveDirection direction)
        {
            if (!sendNavigationEvents || selectedObject == null)
            {
                return;
            }

            var data = new AxisEventData(this) { moveDir = direction };
            foreach (IMoveHandler h in selectedObject.GetComponents<IMoveHandler>())
            {
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                {
                    h.OnMove(data);
                }
            }
        }
    }
}

// Stand-in for the game's event bus, written from the add-on's callers.
using System;
using System.Collections.Generic;

namespace Assets.Code.Events
{
    /// <summary>
    /// Keeps listeners per event class; Trigger calls them in priority order (higher first).
    /// </summary>
    public static class EventManager
    {
        private sealed class Listener
        {
            public Delegate Callback;
            public bool Once;
            public int Priority;
        }

        private static readonly Dictionary<Type, List<Listener>> s_listeners = new Dictionary<Type, List<Listener>>();

        public static void AddListener<T>(Action<T> listener, bool once = false, int priority = 0)
        {
            if (!s_listeners.TryGetValue(typeof(T), out List<Listener> listeners))
            {
                listeners = new List<Listener>();
                s_listeners.Add(typeof(T), listeners);
            }

            int index = 0;
            while (index < listeners.Count && listeners[index].Priority >= priority)
            {
                index++;
            }

            listeners.Insert(index, new Listener { Callback = listener, Once = once, Priority = priority });
        }

        public static void RemoveListener<T>(Action<T> listener)
        {
            if (s_listeners.TryGetValue(typeof(T), out List<Listener> listeners))
            {
                listeners.RemoveAll(entry => entry.Callback.Equals(listener));
            }
        }

        /// <summary>
        /// Calls every listener registered for the event's class.
        /// </summary>
        public static void Trigger<T>(T evt)
        {
            if (!s_listeners.TryGetValue(typeof(T), out List<Listener> listeners))
            {
                return;
            }

            foreach (Listener entry in listeners.ToArray())
            {
                if (entry.Once)
                {
                    listeners.Remove(entry);
                }

                ((Action<T>)entry.Callback)(evt);
            }
        }
    }
}

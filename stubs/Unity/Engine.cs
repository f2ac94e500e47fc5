// Stand-in for the Unity engine's value types, IMGUI events, time, application loop, logging and math.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public int x { get; set; }

        public int y { get; set; }

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(Vector2Int other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is Vector2Int v && Equals(v);

        public override int GetHashCode() => HashCode.Combine(x, y);

        public override string ToString() => $"({x}, {y})";

        public static bool operator ==(Vector2Int a, Vector2Int b) => a.Equals(b);

        public static bool operator !=(Vector2Int a, Vector2Int b) => !a.Equals(b);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>Real math helpers.</summary>
    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    /// <summary>Frame counter and clocks; advanced by <see cref="Application.RunFrame"/>.</summary>
    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float time { get; internal set; }


        public static float deltaTime { get; internal set; } = 1f / 60f;
    }

    /// <summary>Writes log lines to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine(message);

        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    /// <summary>The application loop: a frame call for the start and tests, and Quit.</summary>
    public static class Application
    {
        public static event Action quitting;

        /// <summary>
        /// Runs one frame: advances <see cref="Time"/>, runs Start (first frame of each behaviour), Update, one coroutine
        /// step, LateUpdate, then OnGUI with a Layout and a Repaint event on every live, active and enabled MonoBehaviour.
        /// </summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in Object.Live.OfType<MonoBehaviour>().Where(b => !b.started && b.isActiveAndEnabled).ToArray())
            {
                b.started = true;
                Object.CallMagic(b, "Start");
            }

            MonoBehaviour.CallOnAll("Update");
            MonoBehaviour.StepCoroutines();
            MonoBehaviour.CallOnAll("LateUpdate");
            Event.Send(new Event { type = EventType.Layout });
            Event.Send(new Event { type = EventType.Repaint });
        }

        /// <summary>
        /// Runs OnApplicationQuit on every live, active and enabled MonoBehaviour, raises <see cref="quitting"/>, then
        /// destroys every live object (so OnDisable/OnDestroy run).
        /// </summary>
        public static void Quit()
        {
            MonoBehaviour.CallOnAll("OnApplicationQuit");
            quitting?.Invoke();
            foreach (GameObject go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray())
            {
                Object.Destroy(go);
            }
        }
    }

    /// <summary>Clipboard of the immediate-mode GUI.</summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public enum EventType
    {
        KeyDown,
        Repaint,
        Layout,
        Used
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8
    }

    /// <summary>The keys the add-on names.</summary>
    public enum KeyCode
    {
        None = 0,
        Return,
        Escape,
        Space,
        A,
        D,
        S,
        W,
        KeypadEnter,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        PageUp,
        PageDown,
        F2,
        F11
    }

    /// <summary>An immediate-mode GUI event as OnGUI sees it through <see cref="current"/>.</summary>
    public sealed class Event
    {
        private EventType eventType;

        public static Event current { get; set; }

        public EventType rawType { get; private set; }

        /// <summary>The event's type; reads Used once <see cref="Use"/> was called.</summary>
        public EventType type
        {
            get => eventType;
            set
            {
                eventType = value;
                rawType = value;
            }
        }

        public KeyCode keyCode { get; set; }

        public EventModifiers modifiers { get; set; }

        public bool shift => (modifiers & EventModifiers.Shift) != 0;

        public bool control => (modifiers & EventModifiers.Control) != 0;

        public bool alt => (modifiers & EventModifiers.Alt) != 0;

        public void Use() => eventType = EventType.Used;

        /// <summary>
        /// Sends a KeyDown of <paramref name="key"/> with <paramref name="modifiers"/> held to OnGUI of every live, active and
        /// enabled MonoBehaviour (as Event.current); returns the event, whose type reads Used when a handler used it.
        /// </summary>
        public static Event SendKey(KeyCode key, EventModifiers modifiers = EventModifiers.None) =>
            Send(new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers });

        internal static Event Send(Event e)
        {
            current = e;
            try
            {
                MonoBehaviour.CallOnAll("OnGUI");
            }
            finally
            {
                current = null;
            }

            return e;
        }
    }

    /// <summary>Draws a UI graphic; the add-on reads its alpha and cull flag.</summary>
    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public bool cull { get; set; }

        public float GetAlpha() => alpha;
    }
}

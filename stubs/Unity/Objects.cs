// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object: a unique instance id, a name, a registry of live objects and the "fake null" rule
    /// (a destroyed object compares equal to null).
    /// </summary>
    public class Object
    {
        private static int nextInstanceId;
        internal static readonly List<Object> Live = new List<Object>();
        private readonly int instanceId = ++nextInstanceId;
        private string objectName;
        internal bool destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name
        {
            get => this is Component c && c.gameObject is GameObject go ? go.name : objectName;
            set
            {
                if (this is Component c && c.gameObject is GameObject go)
                {
                    go.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        /// <summary>Destroys at once: runs OnDisable/OnDestroy, detaches, and from then on the object equals null.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray())
                {
                    Destroy(child.gameObject);
                }

                foreach (Component c in go.Components.ToArray())
                {
                    c.DestroyComponent();
                }

                go.transform.SetParentInternal(null);
                go.destroyed = true;
                Live.Remove(go);
            }
            else if (obj is Transform t)
            {
                Destroy(t.gameObject);
            }
            else if (obj is Component comp)
            {
                comp.DestroyComponent();
                comp.gameObject.Components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
                Live.Remove(obj);
            }
        }

        /// <summary>Moves the object's root into the scene that survives scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.ownScene = new Scene("DontDestroyOnLoad");
            }
        }

        /// <summary>First live object of type T (components only on active objects).</summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Live.OfType<T>().FirstOrDefault(o => !(o is Component c) || c.gameObject.activeInHierarchy);

        /// <summary>
        /// Calls a parameterless "magic" method (Awake, OnEnable...) declared anywhere in the type chain, whatever its access;
        /// as the engine does, an exception it throws is logged and does not reach the caller.
        /// </summary>
        internal static void CallMagic(object target, string method)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    return;
                }
            }
        }
    }

    /// <summary>An object in the scene: a name, an active flag, a Transform and an ordered list of components.</summary>
    public sealed class GameObject : Object
    {
        [ThreadStatic]
        internal static GameObject Attaching;
        internal readonly List<Component> Components = new List<Component>();
        internal Scene? ownScene;
        private bool activeSelfFlag = true;
        internal bool notifiedActive = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownScene = SceneManager.GetActiveScene();
            AddComponent(typeof(Transform));
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform => (Transform)Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>The scene of the hierarchy's root.</summary>
        public Scene scene => transform.root.gameObject.ownScene ?? default;

        public void SetActive(bool value)
        {
            activeSelfFlag = value;
            NotifyActiveChanged();
        }

        /// <summary>Runs Awake/OnEnable/OnDisable on every object in this subtree whose activeInHierarchy changed.</summary>
        internal void NotifyActiveChanged()
        {
            bool now = activeInHierarchy;
            if (now != notifiedActive)
            {
                notifiedActive = now;
                foreach (Behaviour b in Components.OfType<Behaviour>().ToArray())
                {
                    if (now)
                    {
                        b.Activate();
                    }
                    else if (b.enabled && b.awoken)
                    {
                        CallMagic(b, "OnDisable");
                    }
                }
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.NotifyActiveChanged();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component on this object, then runs Awake (and OnEnable when active and enabled).</summary>
        public Component AddComponent(Type type)
        {
            GameObject previous = Attaching;
            Attaching = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            finally
            {
                Attaching = previous;
            }

            if (c is Behaviour b && activeInHierarchy)
            {
                b.Activate();
            }

            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>Self first, then children depth-first in sibling order; inactive subtrees skipped unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Subtree(includeInactive).SelectMany(go => go.Components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.Components.OfType<T>());
                }
            }

            return found.ToArray();
        }

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }

            yield return this;
            foreach (Transform child in transform.Children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Subtree(includeInactive))
                {
                    yield return go;
                }
            }
        }
    }

    /// <summary>A part attached to a GameObject. Made by AddComponent; made with new it gets a GameObject of its own.</summary>
    public class Component : Object
    {
        private readonly GameObject owner;

        public Component()
        {
            owner = GameObject.Attaching;
            GameObject.Attaching = null;
            if (owner == null)
            {
                owner = new GameObject(GetType().Name);
            }

            owner.Components.Add(this);
        }

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        internal virtual void DestroyComponent()
        {
            destroyed = true;
            Live.Remove(this);
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
    }

    /// <summary>Position and place in the hierarchy: parent, ordered children, sibling index.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => Children.Count;

        public Vector3 localPosition { get; set; }

        /// <summary>World position: the parents' positions added up (no rotation or scale).</summary>
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves this transform to the end of p's children (or to the root), keeping both sides in step.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            SetParentInternal(p);
            if (worldPositionStays)
            {
                position = world;
            }

            gameObject.NotifyActiveChanged();
        }

        internal void SetParentInternal(Transform p)
        {
            parentTransform?.Children.Remove(this);
            parentTransform = p;
            p?.Children.Add(this);
        }

        public Transform GetChild(int index) => Children[index];

        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.Children.IndexOf(this);

        /// <summary>True when p is this transform or one of its ancestors.</summary>
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == p)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Finds a descendant by a child name or a "a/b/c" path.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t?.Children.FirstOrDefault(c => c.name == part);
            }

            return t;
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    /// <summary>A component that can be enabled and disabled; runs Awake once, OnEnable/OnDisable as its state changes.</summary>
    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool awoken;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }

                enabledFlag = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    CallMagic(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject.activeInHierarchy;

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                CallMagic(this, "Awake");
            }

            if (enabledFlag && gameObject.activeInHierarchy)
            {
                CallMagic(this, "OnEnable");
            }
        }

        internal override void DestroyComponent()
        {
            if (awoken && isActiveAndEnabled)
            {
                CallMagic(this, "OnDisable");
            }

            if (awoken)
            {
                CallMagic(this, "OnDestroy");
            }

            base.DestroyComponent();
        }
    }

    /// <summary>Handle of a running coroutine.</summary>
    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal MonoBehaviour Owner;
        internal bool Done;
    }

    /// <summary>
    /// Script base class. Coroutines run to their first yield inside StartCoroutine, then advance one yield per
    /// <see cref="StepCoroutines"/> (a yielded IEnumerator runs nested; a yielded Coroutine is waited for; an exception
    /// is logged and ends the coroutine).
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { Owner = this };
            co.Stack.Push(routine);
            Running.Add(co);
            Step(co);
            return co;
        }

        private static void Stop(Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in Running.Where(match).ToArray())
            {
                c.Done = true;
                Running.Remove(c);
            }
        }

        /// <summary>Advances every running coroutine by one yield; returns how many are still running.</summary>
        public static int StepCoroutines()
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (c.Owner == null || !c.Owner.gameObject.activeInHierarchy)
                {
                    Stop(x => x == c);
                }
                else if (!c.Done)
                {
                    Step(c);
                }
            }

            return Running.Count;
        }

        /// <summary>Steps the coroutines until none is left (at most maxSteps steps); returns how many are still running.</summary>
        public static int RunCoroutines(int maxSteps = 1000)
        {
            int left = Running.Count;
            for (int i = 0; i < maxSteps && left > 0; i++)
            {
                left = StepCoroutines();
            }

            return left;
        }

        private static void Step(Coroutine co)
        {
            while (co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                if (top.Current is Coroutine waited && !waited.Done)
                {
                    return;
                }

                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stack.Clear();
                    break;
                }

                if (!more)
                {
                    co.Stack.Pop();
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }

                return;
            }

            co.Done = true;
            Running.Remove(co);
        }

        /// <summary>Calls a magic method on every live, active and enabled MonoBehaviour.</summary>
        internal static void CallOnAll(string method)
        {
            foreach (MonoBehaviour b in Live.OfType<MonoBehaviour>().ToArray())
            {
                if (b != null && b.isActiveAndEnabled)
                {
                    CallMagic(b, method);
                }
            }
        }
    }
}

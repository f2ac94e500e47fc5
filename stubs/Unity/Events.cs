// Stand-in for Unity's serializable events (UnityEngine.Events): runtime listeners and persistent (serialized) calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Holds the persistent calls (target and method name, as set up in the editor) and invokes them by name.
    /// </summary>
    public abstract class UnityEventBase
    {
        private readonly List<(Object target, string method)> persistent = new List<(Object, string)>();

        public int GetPersistentEventCount() => persistent.Count;

        public string GetPersistentMethodName(int index) => persistent[index].method;

        public Object GetPersistentTarget(int index) => persistent[index].target;

        /// <summary>Declares a persistent call, as the editor would serialize one (for the start and tests).</summary>
        public void AddPersistentCall(Object target, string methodName) => persistent.Add((target, methodName));

        /// <summary>Calls each persistent target's method by name, passing the event's arguments when it takes them.</summary>
        protected void InvokePersistent(params object[] args)
        {
            foreach ((Object target, string method) in persistent.ToArray())
            {
                MethodInfo m = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == method && (x.GetParameters().Length == 0 || x.GetParameters().Length == args.Length));
                m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction a in listeners.ToArray())
            {
                a();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                a(arg0);
            }
        }
    }
}

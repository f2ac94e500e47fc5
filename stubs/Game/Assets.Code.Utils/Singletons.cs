// Stand-in for the game's singleton base types, written from the add-on's callers.
namespace Assets.Code.Utils
{
    /// <summary>
    /// Stand-in for the game's plain singleton: the instance is whatever was last assigned.
    /// </summary>
    public class Singleton<T>
    {
        public static T Instance { get; set; }

        public static bool HasInstance()
        {
            return SingletonState.IsAlive(Instance);
        }

        public static bool TryGetInstance(out T instance)
        {
            instance = Instance;
            return SingletonState.IsAlive(instance);
        }
    }

    /// <summary>
    /// Stand-in for the game's behaviour singleton: the instance is whatever was last assigned.
    /// </summary>
    public class SingletonMonoBehaviour<T> : UnityEngine.MonoBehaviour
    {
        public static T Instance { get; set; }

        public static bool HasInstance(bool logMissing = false, bool quietMissing = false)
        {
            return SingletonState.IsAlive(Instance);
        }

        public static bool TryGetInstance(out T instance)
        {
            instance = Instance;
            return SingletonState.IsAlive(instance);
        }
    }

    internal static class SingletonState
    {
        /// <summary>
        /// A destroyed engine object counts as missing, as the engine's own null check does.
        /// </summary>
        internal static bool IsAlive(object instance)
        {
            if (instance is UnityEngine.Object engineObject)
            {
                return engineObject != null;
            }

            return instance != null;
        }
    }
}

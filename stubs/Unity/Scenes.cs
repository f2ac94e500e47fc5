// Stand-in for Unity's scene management (UnityEngine.SceneManagement), timeline director (UnityEngine.Playables), assertions and the Input System UI module.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool IsValid() => name != null;
    }

    /// <summary>The active scene and the sceneLoaded event.</summary>
    public static class SceneManager
    {
        private static Scene active = new Scene("Main");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Makes a scene of this name active (with Single mode) and raises <see cref="sceneLoaded"/> with it.</summary>
        public static Scene RaiseSceneLoaded(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = new Scene(name);
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
            }

            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>Plays a timeline; <see cref="Stop"/> raises stopped.</summary>
    public class PlayableDirector : Behaviour
    {
        public event Action<PlayableDirector> stopped;

        public void Stop() => stopped?.Invoke(this);
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Run-time assertions (the add-on imports the namespace only).</summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module of the Input System (the add-on imports the namespace only).</summary>
    public class InputSystemUIInputModule : EventSystems.UIBehaviour
    {
    }
}

using Dd2Accessibility;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Does the loader's part and no more: creates the plug-in's GameObject, adds CorePlugin (Awake runs with the
    /// loader stand-in's Logger and Config), lets one frame of OnGUI run, then quits so OnDestroy runs. The log and
    /// what the screen reader received are printed to standard output as they happen.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            GameObject manager = new GameObject("Plugins");
            manager.AddComponent<CorePlugin>();
            Application.RunFrame();
            Application.Quit();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dd2Accessibility;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Does what the start does (the plug-in's GameObject with CorePlugin added, so Awake runs and the licence check
    /// refuses), keeps what was spoken then, and begins behind the licence check: InitializeProtectedFeatures runs once,
    /// by reflection, so every announcer, hotkey, patch and the scene hook are in place as the program joins them.
    /// </summary>
    public sealed class PluginFixture
    {
        public PluginFixture()
        {
            ScreenReader.Clear();
            Manager = new GameObject("Plugins");
            Plugin = Manager.AddComponent<CorePlugin>();
            SpokenAtStart = ScreenReader.Spoken.ToList();
            ScreenReader.Clear();
            typeof(CorePlugin).GetMethod("InitializeProtectedFeatures", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Plugin, null);
            SpokenAtFeatureStart = ScreenReader.Spoken.ToList();
            ScreenReader.Clear();
        }

        public GameObject Manager { get; }

        public CorePlugin Plugin { get; }

        public IReadOnlyList<string> SpokenAtStart { get; }

        public IReadOnlyList<string> SpokenAtFeatureStart { get; }
    }

    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}

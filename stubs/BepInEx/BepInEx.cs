// Stand-in for the BepInEx loader's plug-in API (BepInEx, BepInEx.Configuration, BepInEx.Logging), written from the add-on's callers.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plug-in class for the loader.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>
    /// Base of a plug-in: the loader hands it a log source and a config file named after its
    /// BepInPlugin attribute before Awake runs.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
            Config = new ConfigFile();
        }

        public ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }

    /// <summary>
    /// The loader's own Harmony build has UnpatchSelf; Lib.Harmony lacks it, so it hands on to
    /// UnpatchAll with the instance's id.
    /// </summary>
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Section and key of one setting.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, string description)
        {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public string Description { get; }
    }

    /// <summary>One bound setting; holds the default until something sets Value.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigDefinition definition, T defaultValue, string description)
            : base(definition, description)
        {
            Value = defaultValue;
        }

        public T Value { get; set; }
    }

    /// <summary>
    /// The plug-in's settings, kept in memory. Binding a key that is bound already returns the
    /// same entry, with the value it holds.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing) && existing is ConfigEntry<T> bound)
            {
                return bound;
            }

            ConfigEntry<T> entry = new ConfigEntry<T>(definition, defaultValue, description);
            _entries[definition] = entry;
            return entry;
        }

        public bool Remove(ConfigDefinition key) => _entries.Remove(key);

        /// <summary>Settings live in memory here, so there is nothing to write.</summary>
        public void Save()
        {
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log source; each line goes to standard output.</summary>
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }
    }
}

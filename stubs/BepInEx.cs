// Stand-in for the mod loader (BepInEx): the plugin attribute and base class, the config folder, a log
// source that writes to the console, and a ConfigFile held in memory: its entries are what the in-game
// config manager lists and sets, and it never reads or writes a file of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' config files; a run points it at a folder of its own</summary>
        public static string ConfigPath { get; set; } = "";
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object data) => Console.WriteLine($"[Info   : {source}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning: {source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// <summary>The entry, null when there is none, as the config manager finds it</summary>
        public ConfigEntryBase this[string section, string key] =>
            entries.TryGetValue(new ConfigDefinition(section, key), out var entry) ? entry : null;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var bound))
                return bound as ConfigEntry<T> ?? throw new ArgumentException($"{section}/{key} is bound to another type");
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries.Add(definition, entry);
            return entry;
        }

        public bool Remove(ConfigDefinition key) => entries.Remove(key);

        internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }

    public sealed record ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = Check(section);
            Key = Check(key);
        }

        /// <summary>A name that a config file's [section] or key = value line couldn't hold is refused</summary>
        private static string Check(string name)
        {
            if (name.Length == 0 || name.Trim() != name || name.IndexOfAny(new[] { '=', '[', ']', '\n', '\r' }) >= 0)
                throw new ArgumentException($"\"{name}\" can't be a config section or key");
            return name;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }

        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }

        /// <summary>Sets the value from text, as the config manager does with what is typed or picked</summary>
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, description)
        {
            this.file = file;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged(this);
            }
        }

        public override void SetSerializedValue(string text) => Value = typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text, true)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>Only the tags are kept: the text and the acceptable values are for the config manager's eyes</summary>
    public class ConfigDescription
    {
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) => Tags = tags;
    }

    public abstract class AcceptableValueBase { }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }

        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
    }
}

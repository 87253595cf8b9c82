/*
 * Helpers over a BepInEx ConfigFile. ConfigMirror binds entries with display tags, turns off
 * saving on every set, and reports setting changes to a callback except while Sync runs.
 * StateEntries keeps one three-way string entry per key (inherit, true or false) and rebinds it
 * when its section changes. A caller Sets every current key and then calls RemoveUnset to drop the
 * rest.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Ralrilix.Shared
{
    /// <summary>
    /// Carried as a description tag on each bound entry, giving its sort order and display name.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public string DispName;
    }

    internal class ConfigMirror
    {
        private readonly ConfigFile config;
        private readonly Action changed;
        private bool syncing;

        public ConfigMirror(ConfigFile config, Action changed)
        {
            this.config = config;
            this.changed = changed;
            // Setting a value no longer writes the file on its own.
            config.SaveOnConfigSet = false;
            config.SettingChanged += OnSettingChanged;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description, AcceptableValueBase acceptableValues = null, int? order = null, string displayName = null)
        {
            var attributes = new ConfigurationManagerAttributes { Order = order, DispName = displayName };
            var desc = new ConfigDescription(description, acceptableValues, attributes);
            return config.Bind(section, key, defaultValue, desc);
        }

        public void Remove(ConfigEntryBase entry)
        {
            config.Remove(entry.Definition);
        }

        public void Sync(Action apply)
        {
            // Changes made inside apply don't reach the callback, and finally clears the flag even
            // if apply throws.
            syncing = true;
            try
            {
                apply();
            }
            finally
            {
                syncing = false;
            }
        }

        public static void SetDisplayName(ConfigEntryBase entry, string displayName)
        {
            foreach (var tag in entry.Description.Tags)
            {
                // Edits the existing tag in place. Entries without one are left as they are.
                if (tag is ConfigurationManagerAttributes attributes) attributes.DispName = displayName;
            }
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            if (!syncing) changed();
        }
    }

    internal class StateEntries
    {
        public const string Inherit = "inherit";
        private static readonly AcceptableValueList<string> values = new AcceptableValueList<string>(Inherit, "true", "false");
        private readonly ConfigMirror mirror;
        private readonly string help;
        /// <summary>
        /// Both collections are keyed case-insensitively, so "Wood" and "wood" share one entry.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<string>> entries = new Dictionary<string, ConfigEntry<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public StateEntries(ConfigMirror mirror, string help)
        {
            this.mirror = mirror;
            this.help = help;
        }

        public void Set(string section, string key, string displayName, bool? state)
        {
            string entryName = GetEntryName(key, displayName);
            // A key bound under another section is removed and bound again in the new one.
            if (entries.TryGetValue(key, out var entry) && entry.Definition.Section != section)
            {
                mirror.Remove(entry);
                entries.Remove(key);
                entry = null;
            }

            if (entry == null)
            {
                try
                {
                    entry = mirror.Bind(section, key, Inherit, $"Prefab {key} - {help}", values, null, entryName);
                }
                catch (ArgumentException)
                {
                    // When binding is refused, the key is left out and not marked as set.
                    return;
                }

                entries[key] = entry;
            }
            else
            {
                ConfigMirror.SetDisplayName(entry, entryName);
            }

            entry.Value = Format(state);
            set.Add(key);
        }

        public void RemoveUnset()
        {
            // Keys are collected first because the dictionary can't change while it is enumerated.
            // Clearing set starts the next round.
            var unset = new List<string>();
            foreach (var pair in entries)
            {
                if (!set.Contains(pair.Key))
                {
                    mirror.Remove(pair.Value);
                    unset.Add(pair.Key);
                }
            }

            foreach (string key in unset) entries.Remove(key);
            set.Clear();
        }

        public bool TryGetState(string key, out bool? state)
        {
            state = null;
            if (!entries.TryGetValue(key, out var entry)) return false;
            // Returns true for any known key. The state stays null for inherit or any value that
            // isn't a boolean.
            if (bool.TryParse(entry.Value, out bool value)) state = value;
            return true;
        }

        public static string Format(bool? state)
        {
            if (!state.HasValue) return Inherit;
            return state.Value ? "true" : "false";
        }

        private static string GetEntryName(string key, string displayName)
        {
            string name = displayName.Trim();
            // Example: key Wood with display Oak gives "Oak (Wood)". A blank display, or one equal
            // to the key, gives just Wood.
            if (name.Length == 0 || name.Equals(key, StringComparison.OrdinalIgnoreCase)) return key;
            return $"{name} ({key})";
        }
    }
}

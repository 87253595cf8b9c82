// The host's part, as the game and its mod loader do it: builds a small world on the stand-ins in
// stubs/ (a player with 8 inventory slots at a workbench, a few items and three recipes), opens the
// crafting screen, loads the plugin with AddComponent<Plugin>() and runs the example's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using CraftMore;
using TMPro;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Holds the whole run's state. Its constructor resets the stubs' static singletons and
    /// recorder lists, so one World per process run starts from a known state.
    /// </summary>
    public sealed class World : IDisposable
    {
        /// <summary>One frame's seconds: a power of two, so that frames add up to whole seconds exactly</summary>
        public const float FrameSeconds = 0.125f;
        public readonly Player Player;
        public readonly InventoryGui Gui;
        /// <summary>
        /// Keyed case-insensitively, so "select club" finds "Club". An unknown name makes the
        /// indexer throw KeyNotFoundException, which the command loop prints as an error.
        /// </summary>
        public readonly Dictionary<string, Recipe> Recipes = new Dictionary<string, Recipe>(StringComparer.OrdinalIgnoreCase);
        public Plugin Plugin { get; private set; }

        public World(string configFolder)
        {
            // The config folder is set and created before Load runs at the end of the constructor.
            Paths.ConfigPath = Path.GetFullPath(configFolder);
            Directory.CreateDirectory(Paths.ConfigPath);
            // Fresh singletons and cleared recorder lists keep held keys, drops and played effects
            // from an earlier World in the same process from carrying over.
            ObjectDB.instance = new ObjectDB();
            ZoneSystem.instance = new ZoneSystem();
            ZInput.Held.Clear();
            ItemDrop.Dropped.Clear();
            EffectList.Played.Clear();
            // Each pair is an item name and its max stack. A Club stacks to 1, so each one takes a
            // whole slot.
            foreach (var (item, maxStack) in new[] { ("Wood", 50), ("Resin", 50), ("Feather", 50), ("Stone", 50), ("Torch", 20), ("Arrow", 100), ("Club", 1) })
            {
                // The GameObject's name and SharedData.m_name are both the item's name. Prefab
                // looks items up by the first, and the inventory matches stacks by the second.
                var prefab = new GameObject(item).AddComponent<ItemDrop>();
                prefab.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = item, m_maxStackSize = maxStack };
                ObjectDB.instance.m_items.Add(prefab.gameObject);
            }
            // Naming the workbench's effect list lets Wait's report tell its effects apart from
            // the screen's own "crafting screen" list.
            var workbench = new GameObject("Workbench").AddComponent<CraftingStation>();
            workbench.m_craftItemEffects = new EffectList { m_name = "workbench" };
            // Recipes can only be added after the item loop, because Prefab looks each item up in
            // ObjectDB. The Torch needs no station, and an Arrow craft yields 10.
            AddRecipe("Club", workbench, 1, ("Wood", 5));
            AddRecipe("Torch", null, 1, ("Wood", 1), ("Resin", 1));
            AddRecipe("Arrow", workbench, 10, ("Wood", 1), ("Feather", 1));
            // The Player's Awake sets Player.m_localPlayer, which OnCraftPressed reads.
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_currentStation = workbench;
            // The screen's Awake builds the Craft button, its text and the progress bar that Hint
            // and Show read.
            Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            Load();
        }

        /// <summary>Loads the plugin as the mod loader does</summary>
        public void Load() => Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        /// <summary>Destroys the plugin as the game does on exit</summary>
        public void Unload() => UnityEngine.Object.Destroy(Plugin.gameObject);

        /// <summary>One frame: the plugin's Update, then the open screen's recipe update</summary>
        public void Frame()
        {
            // Unity's bool conversion is false once the plugin is destroyed. The plugin's Update
            // runs before the screen's, so its changes are in place before the craft timer
            // advances.
            if (Plugin) Plugin.SendMessage("Update");
            // UpdateRecipe runs only while the screen is active. Hide deactivates the screen and
            // stops the timer.
            if (Gui.gameObject.activeSelf) Gui.UpdateRecipe(Player, FrameSeconds);
        }

        /// <summary>The label the plugin puts under the Craft button, null while it is hidden or not made yet</summary>
        public string Hint
        {
            get
            {
                // Find gives null until the plugin has made the label, and ?. stops the lookup
                // there.
                var label = Gui.m_craftButton.Find("CraftMoreHint")?.GetComponent<TMP_Text>();
                return label && label.gameObject.activeSelf ? label.text : null;
            }
        }

        public string Run(string line)
        {
            // The line splits into at most two parts, the command and the rest. For example, "set
            // General/Key = 3" gives "set" and "General/Key = 3".
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0].ToLowerInvariant())
            {
                // Give needs both an item name and a count.
                case "give": return Give(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                case "hold":
                    // Parsing ignores case, so "hold leftshift" gives KeyCode.LeftShift. ZInput
                    // maps that key to AltPlace, the multi-craft button.
                    ZInput.Held.Add(Enum.Parse<KeyCode>(rest, true));
                    return "holding " + string.Join(", ", ZInput.Held);
                case "release":
                    ZInput.Held.Remove(Enum.Parse<KeyCode>(rest, true));
                    return "holding " + (ZInput.Held.Count > 0 ? string.Join(", ", ZInput.Held) : "nothing");
                case "select":
                    // The screen is shown first, since its recipe update only runs while it is
                    // active.
                    Gui.Show();
                    Gui.m_selectedRecipe = new RecipeSelection { Recipe = Recipes[rest] };
                    return "selected " + Gui.m_selectedRecipe.Recipe.name;
                case "craft":
                    Gui.OnCraftPressed();
                    // OnCraftPressed sets the timer to 0 only when it starts a craft. A timer
                    // still at -1, or one already running, reports that no craft started.
                    if (Gui.m_craftTimer != 0f) return "the game didn't start a craft";
                    // With the screen's defaults, a multi-craft of Arrow reads "5 x 10 in 5 s" and
                    // a single one reads "1 x 10 in 1 s".
                    var amount = Gui.m_multiCrafting ? Gui.m_multiCraftAmount : 1;
                    var seconds = Gui.m_multiCrafting ? Gui.m_multiCraftDuration : Gui.m_craftDuration;
                    return $"crafting {Gui.m_craftRecipe.name}: {amount} x {Gui.m_craftRecipe.m_amount} in {seconds} s";
                case "cancel":
                    Gui.OnCraftCancelPressed();
                    return "canceled";
                case "hide":
                    Gui.Hide();
                    return "screen hidden";
                // Invariant culture makes "2.5" parse the same whatever the machine's locale.
                case "wait": return Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                case "set": return Set(rest);
                case "show": return Show();
                default: return "unknown command; give ITEM N, hold KEY, release KEY, select RECIPE, craft, cancel, hide, wait SECONDS, set SECTION/KEY=VALUE, show";
            }
        }

        public void Dispose()
        {
            // The plugin is unloaded only if it still exists, and then the screen is destroyed.
            if (Plugin) Unload();
            UnityEngine.Object.Destroy(Gui.gameObject);
        }

        private void AddRecipe(string item, CraftingStation station, int amount, params (string item, int amount)[] materials)
        {
            var recipe = new Recipe { name = item, m_item = Prefab(item), m_amount = amount, m_craftingStation = station };
            // Each material amount is per single craft. HaveRequirements and ConsumeResources
            // multiply it by the craft amount.
            recipe.m_resources = materials.Select(material => new Piece.Requirement { m_resItem = Prefab(material.item), m_amount = material.amount }).ToArray();
            Recipes.Add(item, recipe);
        }

        private static ItemDrop Prefab(string item) => ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>();

        private string Give(string[] words)
        {
            // The item is found by case-insensitive name, and prefab.name, with its exact case,
            // goes on to AddItem.
            var prefab = ObjectDB.instance.m_items.Find(item => string.Equals(item.name, words[0], StringComparison.OrdinalIgnoreCase));
            if (prefab == null) return "no item " + words[0];
            var count = int.Parse(words[1], CultureInfo.InvariantCulture);
            // A null result means nothing was added. With 8 empty slots, "give wood 500" finds
            // room for 8 × 50 = 400 and reports no room.
            var added = Player.GetInventory().AddItem(prefab.name, count, 1, 0, 0L, "", new Vector2i(-1, -1), false, true, false);
            return added != null ? $"gave {count} {prefab.name}" : $"no room for {count} {prefab.name}";
        }

        private string Wait(float seconds)
        {
            // Only effects played during this wait are reported, grouped with their counts, such
            // as "workbench x2".
            var effects = EffectList.Played.Count;
            // A wait runs whole frames until the time reaches the seconds asked for. For example,
            // "wait 1" runs 8 frames, and "wait 0.3" runs 3 frames, which is 0.375 s.
            for (var time = 0f; time < seconds; time += FrameSeconds) Frame();
            var played = EffectList.Played.Skip(effects).GroupBy(name => name).Select(group => $"{group.Key} x{group.Count()}");
            // A timer of zero or more means a craft is running.
            return $"waited {seconds} s, {(Gui.m_craftTimer >= 0f ? "crafting" : "idle")}; effects played: {string.Join(", ", played.DefaultIfEmpty("none"))}";
        }

        /// <summary>Sets an entry from text, as the in-game config manager does</summary>
        private string Set(string rest)
        {
            var slash = rest.IndexOf('/');
            // The '=' is searched for only after the slash. "General/Enabled=false" gives section
            // "General", key "Enabled" and value "false".
            var equals = rest.IndexOf('=', slash + 1);
            if (slash < 0 || equals < 0) return "usage: set SECTION/KEY=VALUE";
            var section = rest.Substring(0, slash).Trim();
            var key = rest.Substring(slash + 1, equals - slash - 1).Trim();
            // The indexer gives null for an unknown pair. An empty section or key throws from
            // ConfigDefinition's check.
            var entry = Plugin.Config[section, key];
            if (entry == null) return $"no entry {section}/{key}";
            var value = rest.Substring(equals + 1).Trim();
            // The text is parsed to the entry's type, and text that doesn't parse throws.
            // SettingChanged fires only when the value actually changes.
            entry.SetSerializedValue(value);
            return $"set {section}/{key} to {value}";
        }

        private string Show()
        {
            // Each stack is listed on its own, so one item can appear more than once.
            var items = Player.GetInventory().GetAllItems().Select(item => $"{item.m_shared.m_name} {item.m_stack}");
            var dropped = ItemDrop.Dropped.Select(drop => $"{drop.item.m_shared.m_name} {drop.item.m_stack} at {drop.position}");
            return $"inventory: {string.Join(", ", items.DefaultIfEmpty("empty"))} ({Player.GetInventory().GetEmptySlots()} slots free)\n"
                + $"dropped: {string.Join(", ", dropped.DefaultIfEmpty("nothing"))}\n"
                + $"skills: Crafting {Player.m_skills.GetLevel(Skills.SkillType.Crafting)}\n"
                + $"hint: {Hint ?? "(hidden)"}\n"
                + $"button: {Gui.m_craftButton.GetComponentInChildren<TMP_Text>(true).text}\n"
                + $"bar: {Gui.m_craftProgressBar}";
        }
    }
}

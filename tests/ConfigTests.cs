/*
 * Checks how the plugin reads its config file and keeps it in step with its config entries. Lines
 * are written through Configure or straight to the file, then read back through CraftConfig, the
 * log, the file text and the Torch craft amount. A save made by hand is picked up over the frames
 * that follow, while changes to entries rewrite the file and keep its other lines. StateEntries is
 * exercised on its own over a bare ConfigFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx.Configuration;
using Ralrilix.Shared;
using Xunit;

namespace CraftMore.Tests
{
    public class ConfigTests : WorldTest
    {
        [Fact]
        public void ReadsTheSettingsAndKeyLines()
        {
            Configure("show hints = FALSE ## hints", "Full Experience = false", "one at a time = False", "",
                "## keys", "leftshift = 7", "F = stack", "Alpha1 = ALL", "G = 20000");
            Assert.False(CraftConfig.ShowHints || CraftConfig.FullExperience || CraftConfig.OneAtATime);
            // Key names and modes match in any case and come back in the enum's spelling, Stack
            // and All carry a count of 0, and 20000 is cut to 10000.
            Assert.Equal(new[] { "LeftShift Count 7", "F Stack 0", "Alpha1 All 0", "G Count 10000" },
                CraftConfig.Keys.Select(key => $"{key.Key} {key.Mode} {key.Count}"));
        }

        [Fact]
        public void SkipsUnreadableLinesWithAWarningAndABadTrueFalseKeepsTheValueInUse()
        {
            // Each line fails a different check: no "=", a name that is no key, the None key, a
            // number in place of a key name, a value that is neither a count nor a mode, a zero
            // count, and a true/false setting given something else.
            string[] unreadable = { "no separator", "Banana = 5", "None = 5", "1 = 5", "F = lots", "G = 0", "Show Hints = maybe" };
            // Show Hints is set to false first, so the later "maybe" line can be seen to keep that
            // value.
            Configure(unreadable.Prepend("Show Hints = false").ToArray());
            foreach (var line in unreadable) Assert.Contains($"Couldn't read \"{line}\"", Log.ToString());
            Assert.Empty(CraftConfig.Keys);
            Assert.False(CraftConfig.ShowHints);
        }

        [Fact]
        public void SavingTheFileReloadsItOnTheNextFramesButThePluginsOwnWriteDoesNot()
        {
            // With Ctrl held on Torch, m_multiCraftAmount shows the count the LeftControl line
            // gives.
            Run("select Torch", "hold LeftControl");
            File.WriteAllText(ConfigPath, "LeftControl = 3\r\n");
            // Polls for up to 500 rounds of 10 ms, since the save is noticed some frames later.
            for (var tries = 0; tries < 500 && World.Gui.m_multiCraftAmount != 3; tries++) Frames(10);
            Assert.Equal(3, World.Gui.m_multiCraftAmount);

            Run("set 2 - Keys/Key 1 Crafts=4");
            Frames(300);
            Assert.Equal(4, World.Gui.m_multiCraftAmount);
            // Only the hand-written save logs "reloading"; the entry change reaches the amount
            // without one.
            Assert.Single(Regex.Matches(Log.ToString(), "reloading"));
        }

        [Fact]
        public void ConfigManagerEntriesRewriteTheFileKeepingItsOtherLines()
        {
            Run("set 1 - Crafting/Show Hints=false", "set 2 - Keys/Key 2 Crafts=12", "set 2 - Keys/Key 1=None");
            var text = File.ReadAllText(ConfigPath);
            Assert.StartsWith("## Craft More\r\n", text);
            Assert.Contains("\r\nShow Hints = false ## Lists the keys", text);
            // Setting Key 1 to None leaves its LeftControl line as it was, and Key 2's count of 12
            // changes only the value of the LeftAlt line.
            Assert.Contains("\r\nLeftControl = Stack\r\nLeftAlt = 12\r\n", text);
            Assert.False(CraftConfig.ShowHints);
            Assert.Equal(12, CraftConfig.Keys[1].Count);
        }

        [Fact]
        public void KeySlotsFollowTheFilesKeyLines()
        {
            Configure("F = 1", "G = 2", "H = 3");
            Assert.NotNull(World.Plugin.Config["2 - Keys", "Key 3 Crafts"]);
            Configure("F = 1");
            // Dropping to one key line removes the second slot's entries.
            Assert.Null(World.Plugin.Config["2 - Keys", "Key 2"]);
            Run("set 2 - Keys/Key 1=J");
            Assert.StartsWith("J = 1\r\n", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void StateEntriesSetMoveRemoveAndReadBack()
        {
            var file = new ConfigFile();
            var entries = new StateEntries(new ConfigMirror(file, () => { }), "help");
            entries.Set("A", "Wood", "Oak", true);
            entries.Set("A", "Stone", " stone ", null);
            Assert.Equal("Oak (Wood)", DisplayName(file["A", "Wood"]));
            Assert.Equal("Stone", DisplayName(file["A", "Stone"]));
            Assert.True(entries.TryGetState("Stone", out var inherit));
            Assert.Null(inherit);
            // Both entries were set since the last sweep, so nothing goes, and the next sweep
            // counts only what is set after this.
            entries.RemoveUnset();

            // The same name in another case and section moves the entry: A/Wood is gone afterwards
            // and lookups in any case find B's.
            entries.Set("B", "wood", "Pine", false);
            entries.Set("A", "Bad=Key", "", true);
            // Stone was not set again this round, so it is removed, and the key with "=" was never
            // added.
            entries.RemoveUnset();
            Assert.Null(file["A", "Wood"]);
            Assert.Equal("Pine (wood)", DisplayName(file["B", "wood"]));
            Assert.True(entries.TryGetState("WOOD", out var state));
            Assert.False(state);
            Assert.False(entries.TryGetState("Stone", out _));
            Assert.False(entries.TryGetState("Bad=Key", out _));
            Assert.Equal("inherit true false", $"{StateEntries.Format(null)} {StateEntries.Format(true)} {StateEntries.Format(false)}");
        }

        private static string DisplayName(ConfigEntryBase entry) => ((ConfigurationManagerAttributes)entry.Description.Tags[0]).DispName;

        /// <summary>
        /// Runs frames about every 5 ms for this much real time, so changes that arrive on real
        /// time, such as a file save, can show up between frames.
        /// </summary>
        private void Frames(int milliseconds)
        {
            for (var end = DateTime.UtcNow.AddMilliseconds(milliseconds); DateTime.UtcNow < end; Thread.Sleep(5)) World.Frame();
        }
    }
}

// Each test runs the example's world, with the plugin loaded as the loader does, in a config folder of
// its own and with the console captured. The plugin's state is static, so no two tests run at once.
using System;
using System.IO;
using CraftMore;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CraftMore.Tests
{
    public abstract class WorldTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "craftmore-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Log = new StringWriter();
        protected readonly World World;
        private readonly TextWriter console = Console.Out;

        protected WorldTest()
        {
            Console.SetOut(Log);
            World = new World(Folder);
        }

        protected string ConfigPath => Path.Combine(Folder, "ralrilix.CraftMore.cfg");

        protected int Count(string item) => World.Player.GetInventory().CountItems(item);

        protected void Run(params string[] lines)
        {
            foreach (var line in lines) World.Run(line);
        }

        /// <summary>Writes the config file and loads it, as the plugin does when the file is saved</summary>
        protected void Configure(params string[] lines)
        {
            File.WriteAllLines(ConfigPath, lines);
            CraftConfig.Load();
        }

        public void Dispose()
        {
            World.Dispose();
            ZInput.GamepadActive = false;
            ZInput.Buttons["AltPlace"] = KeyCode.LeftShift;
            Console.SetOut(console);
            Directory.Delete(Folder, true);
        }
    }
}

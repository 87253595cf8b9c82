/*
 * Checks the plugin from load to unload: it writes its default config, logs that it loaded and
 * makes a batch when Ctrl is held, while after unloading a craft makes only one torch and saving
 * the config file no longer makes it reload.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace CraftMore.Tests
{
    public class PluginTests : WorldTest
    {
        [Fact]
        public void LoadsItsConfigAndPatchesAndUnloadingLeavesThePlainGame()
        {
            Assert.Contains("LeftControl = Stack", File.ReadAllText(ConfigPath));
            Assert.Contains("Craft More 1.0.1 loaded", Log.ToString());
            Run("give Wood 50", "give Resin 50", "select Torch", "hold LeftControl", "craft", "wait 2");
            Assert.Equal(2, Count("Torch"));

            World.Unload();
            Run("cancel", "craft", "wait 5");
            Assert.Equal(3, Count("Torch"));
            File.WriteAllText(ConfigPath, "F = 3");
            Thread.Sleep(300);
            Plugin.Watcher.Update();
            Assert.DoesNotContain("reloading", Log.ToString());
        }
    }
}

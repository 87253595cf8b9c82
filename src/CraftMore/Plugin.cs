/*
 * Loads the configuration, starts watching its file with CraftConfig.Load as the reload callback,
 * and applies all patches. Update then polls the watcher each frame.
 */
using BepInEx;
using HarmonyLib;
using Ralrilix.Shared;

namespace CraftMore
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "ralrilix.CraftMore";
        public const string PluginName = "Craft More";
        public const string PluginVersion = "1.0.1";
        internal static ConfigWatcher Watcher;
        private Harmony harmony;

        private void Awake()
        {
            CraftConfig.Init(Config);
            CraftConfig.Load();
            Watcher = new ConfigWatcher(CraftConfig.FilePath, CraftConfig.Load, Logger, PluginName);
            harmony = new Harmony(PluginGuid);
            harmony.PatchAll();
            Logger.LogInfo($"{PluginName} {PluginVersion} loaded");
        }

        private void Update()
        {
            Watcher.Update();
        }

        private void OnDestroy()
        {
            Watcher?.Dispose();
            // UnpatchAll with this Harmony's id removes only the patches made under this plugin's id.
            // The null checks cover an Awake that didn't finish.
            harmony?.UnpatchAll(harmony.Id);
        }
    }
}

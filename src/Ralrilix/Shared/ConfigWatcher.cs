/*
 * Watches one config file and calls a reload callback on the game's thread after it changes. The
 * file system's events only raise a flag; Update, polled every frame, reads the file and reloads
 * when its text differs from the text last seen. Remember takes the text the plugin wrote itself
 * as seen, so its own write doesn't reload.
 */
using System;
using System.IO;
using BepInEx.Logging;

namespace Ralrilix.Shared
{
    internal sealed class ConfigWatcher : IDisposable
    {
        private readonly string path;
        private readonly Action reload;
        private readonly ManualLogSource logger;
        private readonly string name;
        private readonly FileSystemWatcher watcher;
        private volatile bool changed;
        private string seen;

        public ConfigWatcher(string path, Action reload, ManualLogSource logger, string name)
        {
            this.path = Path.GetFullPath(path);
            this.reload = reload;
            this.logger = logger;
            this.name = name;
            seen = Read();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(this.path), Path.GetFileName(this.path));
            // Editors save by writing in place or by renaming a new file over the old one.
            watcher.Changed += OnEvent;
            watcher.Created += OnEvent;
            watcher.Renamed += OnEvent;
            watcher.Deleted += OnEvent;
            watcher.EnableRaisingEvents = true;
        }

        public void Update()
        {
            if (!changed) return;
            changed = false;
            string text = Read();
            // Several events for one save, or the plugin's own write, find the text already seen.
            if (text == seen) return;
            seen = text;
            logger.LogInfo($"{name}: {Path.GetFileName(path)} changed, reloading it");
            reload();
        }

        public void Remember()
        {
            seen = Read();
        }

        public void Dispose()
        {
            watcher.Dispose();
        }

        private void OnEvent(object sender, FileSystemEventArgs args)
        {
            changed = true;
        }

        private string Read()
        {
            // A missing file reads as null, and the reload then writes the default one.
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

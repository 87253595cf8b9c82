using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using Ralrilix.Shared;
using UnityEngine;

namespace CraftMore;

///<summary>Reads ralrilix.CraftMore.cfg in the BepInEx config folder</summary>
internal static class CraftConfig
{
  ///<summary>The file's name</summary>
  private const string FileName = "ralrilix.CraftMore.cfg";

  ///<summary>The config manager section holding Show Hints, Full Experience and One At A Time</summary>
  private const string SettingsSection = "1 - Crafting";

  ///<summary>Every key to hold, and the same key's Crafts value on the line below it</summary>
  private const string KeysSection = "2 - Keys";

  ///<summary>What starts a comment in the file</summary>
  private const string Comment = "##";

  ///<summary>A key's value meaning stack it</summary>
  private const string StackValue = "Stack";

  ///<summary>A key's value meaning craft all of it</summary>
  private const string AllValue = "All";

  private const string ShowHintsKey = "Show Hints";

  private const string FullExperienceKey = "Full Experience";

  private const string OneAtATimeKey = "One At A Time";

  ///<summary>The most a key set to a number crafts at once</summary>
  public const int MaxCount = 10_000;

  /// <summary>The in-game config manager's entries over the plugin's ConfigFile</summary>
  private static ConfigMirror mirror;

  /// <summary>Config manager entry for Show Hints</summary>
  private static ConfigEntry<bool> showHintsEntry;

  /// <summary>Config manager entry for Full Experience</summary>
  private static ConfigEntry<bool> fullExperienceEntry;

  /// <summary>Config manager entry for One At A Time</summary>
  private static ConfigEntry<bool> oneAtATimeEntry;

  /// <summary>The file's path</summary>
  public static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

  ///<summary>Sets up the in-game config manager entries over the plugin's ConfigFile</summary>
  public static void Init(ConfigFile file)
  {
    mirror = new ConfigMirror(file, OnEntryChanged);
    //a plugin loaded again binds its key slots anew, in its new file
    keyEntries.Clear();
    craftsEntries.Clear();
    showHintsEntry = mirror.Bind(SettingsSection, ShowHintsKey, true,
      "List the keys and how many each crafts under the Craft button", order: 3);
    fullExperienceEntry = mirror.Bind(SettingsSection, FullExperienceKey, true,
      "A batch gives the experience of crafting each one separately, so it can raise the skill several levels", order: 2);
    oneAtATimeEntry = mirror.Bind(SettingsSection, OneAtATimeKey, true,
      "A batch crafts its items one after another, each going into your inventory as it's done, instead of all"
      + " of them at the end", order: 1);
  }

  ///<summary>Shows the file's current values in the in-game config manager entries</summary>
  private static void SyncEntries()
  {
    mirror?.Sync(delegate
    {
      showHintsEntry.Value = ShowHints;
      fullExperienceEntry.Value = FullExperience;
      oneAtATimeEntry.Value = OneAtATime;
      for (var slot = 0; slot < keyLines.Count; slot++)
      {
        //one entry a slot, made the first time a slot turns on
        if(slot == keyEntries.Count) BindKeySlot(slot);
        keyEntries[slot].Value = keyLines[slot].Key;
        craftsEntries[slot].Value = keyLines[slot].Value;
      }
      //and drop the slots the file no longer has
      while (keyEntries.Count > keyLines.Count)
      {
        var slot = keyEntries.Count - 1;
        mirror.Remove(keyEntries[slot]);
        mirror.Remove(craftsEntries[slot]);
        keyEntries.RemoveAt(slot);
        craftsEntries.RemoveAt(slot);
      }
    });
  }

  ///<summary>Adds the two entries for a key slot, the Key value that makes it a key and how it crafts</summary>
  private static void BindKeySlot(int slot)
  {
    //the first slots default to the default file's keys, later ones to the file's line
    var first = slot < defaultKeys.Length ? defaultKeys[slot] : keyLines[slot];
    var name = "Key " + (slot + 1);
    //counting down, so the slots stay in the file's order
    var order = 1000 - slot * 2;
    keyEntries.Add(mirror.Bind(KeysSection, name, first.Key,
      "The key to hold while pressing Craft - either side of Ctrl, Shift, Alt and Command counts. When more than one key" +
      " is held, the first slot wins", order: order));
    craftsEntries.Add(mirror.Bind(KeysSection, name + " Crafts", first.Value,
      StackValue + " crafts as many as fit in one inventory slot, " + AllValue +
      " crafts as many as you have the materials for, and a number crafts that many, up to " + MaxCount,
      order: order - 1));
  }

  /// <summary>Loads the file, or writes the default one if none exists</summary>
  public static void Load()
  {
    var path = FilePath;
    var lines = defaultContents;
    try
    {
      if (File.Exists(path)) lines = File.ReadAllLines(path);
      else File.WriteAllText(path, string.Join("\r\n", defaultContents) + "\r\n");
    }
    catch (IOException error)
    {
      Debug.LogWarning($"[Craft More] Couldn't read {path}, using the default keys: {error.Message}");
    }
    Parse(lines);
    SyncEntries();
  }

  /// <summary>Writes the in-game config manager's entries into the file, keeping everything
  /// else in it, then reads it back</summary>
  private static void OnEntryChanged()
  {
    var path = FilePath;
    var lines = defaultContents;
    try
    {
      if (File.Exists(path)) lines = File.ReadAllLines(path);
      var edited = new List<string>(lines);
      SetLine(edited, ShowHintsKey, showHintsEntry.Value ? "true" : "false");
      SetLine(edited, FullExperienceKey, fullExperienceEntry.Value ? "true" : "false");
      SetLine(edited, OneAtATimeKey, oneAtATimeEntry.Value ? "true" : "false");
      SetKeyLines(edited);
      lines = edited.ToArray();
      File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
    }
    catch (IOException error) { Debug.LogWarning($"[Craft More] Couldn't write {path}: {error.Message}"); }
    Parse(lines);
    SyncEntries();
    Plugin.Watcher?.Remember();
  }

  ///<summary>Changes a line's value, keeping its comment. Adding one the file didn't have covers an update on top of an
  ///existing file</summary>
  private static void SetLine(List<string> lines, string key, string valueText)
  {
    var found = false;
    for (var index = 0; index < lines.Count; index++)
    {
      if (!SplitLine(lines[index], out var name, out _, out var comment)
        || !string.Equals(name, key, StringComparison.OrdinalIgnoreCase)) continue;
      lines[index] = JoinLine(name, valueText, comment);
      found = true;
    }
    if (!found) lines.Add(key + " = " + valueText);
  }

  ///<summary>Changes the key lines to the config manager's entries, shown in the same order they'll be parsed in, a key
  ///slot's Crafts value after its key</summary>
  private static void SetKeyLines(List<string> lines)
  {
    var done = 0;
    for (var index = 0; index < lines.Count && done < keyEntries.Count; index++)
    {
      if (!SplitLine(lines[index], out var keyText, out _, out var comment) || !TryParseKey(keyText, out _)) continue;
      //a slot set to None keeps the line's own key
      var key = keyEntries[done].Value;
      lines[index] = JoinLine(key == KeyCode.None ? keyText : key.ToString(), craftsEntries[done].Value.Trim(), comment);
      done++;
    }
  }

  ///<summary>Takes a line apart into the part before its comment's key, value and comment, false when there's no key</summary>
  private static bool SplitLine(string line, out string keyText, out string valueText, out string comment)
  {
    var content = line;
    comment = "";
    var start = content.IndexOf(Comment, StringComparison.Ordinal);
    if (start >= 0)
    {
      comment = content.Substring(start);
      content = content.Substring(0, start);
    }
    var separator = content.IndexOf('=');
    keyText = separator > 0 ? content.Substring(0, separator).Trim() : "";
    valueText = separator > 0 ? content.Substring(separator + 1).Trim() : "";
    return keyText.Length > 0;
  }

  ///<summary>Puts a line together from its parts</summary>
  private static string JoinLine(string keyText, string valueText, string comment)
    => keyText + " = " + valueText + (comment.Length > 0 ? " " + comment : "");

  /// <summary>True and out key when the text is a key the game knows, a letter first since a number is a crafting count, None never being one</summary>
  private static bool TryParseKey(string keyText, out KeyCode key)
  {
    key = default;
    return keyText.Length > 0 && char.IsLetter(keyText[0])
      && Enum.TryParse(keyText, ignoreCase: true, out key) && key != KeyCode.None;
  }

  /// <summary>Whether the keys and what they craft are listed under the Craft button, Show Hints in the file</summary>
  public static bool ShowHints { get; private set; } = true;

  /// <summary>Whether a batch gives the experience of crafting each one separately, Full Experience in the file</summary>
  public static bool FullExperience { get; private set; } = true;

  /// <summary>Whether a batch crafts its items one after another instead of all of them at the end, One At A Time in the
  /// file</summary>
  public static bool OneAtATime { get; private set; } = true;

  ///<summary>Turns what the file's lines say into what's in use, keeping what every key line holds for the config
  ///manager</summary>
  private static void Parse(string[] lines)
  {
    Keys.Clear();
    keyLines.Clear();
    ShowHints = true;
    FullExperience = true;
    OneAtATime = true;
    foreach (var line in lines)
    {
      var content = line;
      var comment = content.IndexOf(Comment, StringComparison.Ordinal);
      if (comment >= 0) content = content.Substring(0, comment);
      if (content.Trim().Length == 0) continue;
      var separator = content.IndexOf('=');
      if (separator <= 0)
      {
        Warn(line);
        continue;
      }
      var name = content.Substring(0, separator).Trim();
      var value = content.Substring(separator + 1).Trim();
      if (string.Equals(name, ShowHintsKey, StringComparison.OrdinalIgnoreCase))
      {
        ShowHints = ParseBool(line, value, ShowHints);
        continue;
      }
      if (string.Equals(name, FullExperienceKey, StringComparison.OrdinalIgnoreCase))
      {
        FullExperience = ParseBool(line, value, FullExperience);
        continue;
      }
      if (string.Equals(name, OneAtATimeKey, StringComparison.OrdinalIgnoreCase))
      {
        OneAtATime = ParseBool(line, value, OneAtATime);
        continue;
      }
      if (!TryParseKey(name, out var key)) //None or a name that isn't a key
      {
        Warn(line);
        continue;
      }
      //kept even when the value can't be read, so the config manager still shows it
      keyLines.Add(new KeyValuePair<KeyCode, string>(key, value));
      if (string.Equals(value, StackValue, StringComparison.OrdinalIgnoreCase))
      {
        Keys.Add(new CraftKey(key, CraftMode.Stack, 0));
        continue;
      }
      if (string.Equals(value, AllValue, StringComparison.OrdinalIgnoreCase))
      {
        Keys.Add(new CraftKey(key, CraftMode.All, 0));
        continue;
      }
      if (int.TryParse(value, out var amount) && amount >= 1)
      {
        Keys.Add(new CraftKey(key, CraftMode.Count, Mathf.Min(amount, MaxCount)));
        continue;
      }
      Warn(line);
    }
  }

  ///<summary>"true" or "false", anything else warns and keeps the value in use</summary>
  private static bool ParseBool(string line, string valueText, bool fallback)
  {
    if (bool.TryParse(valueText, out var value)) return value;
    Warn(line);
    return fallback;
  }

  ///<summary>Tells the log a line couldn't be used, so a typo doesn't turn a key into an ordinary craft with nothing to
  ///say why</summary>
  private static void Warn(string line)
    => Debug.LogWarning($"[Craft More] Couldn't read \"{line.Trim()}\" in {FileName}, skipping it");

  ///<summary>The key slots' defaults in the config manager, the same as the default file's key lines</summary>
  private static readonly KeyValuePair<KeyCode, string>[] defaultKeys =
  {
    new KeyValuePair<KeyCode, string>(KeyCode.LeftControl, StackValue),
    new KeyValuePair<KeyCode, string>(KeyCode.LeftAlt, AllValue)
  };

  ///<summary>Every key's line's value, kept so a reorder the user does in the in-game config manager is written back in
  ///the same order it'll be parsed back in</summary>
  private static readonly List<KeyValuePair<KeyCode, string>> keyLines = new List<KeyValuePair<KeyCode, string>>();

  /// <summary>In-game config manager entries for each key slot's Key and its Crafts value</summary>
  private static readonly List<ConfigEntry<KeyCode>> keyEntries = new List<ConfigEntry<KeyCode>>();

  private static readonly List<ConfigEntry<string>> craftsEntries = new List<ConfigEntry<string>>();

  ///<summary>What's written when there's no file yet, the defaults and a comment for every line so the file says what it's for</summary>
  private static readonly string[] defaultContents =
  {
    "## Craft More",
    "## Changes take effect as soon as this file is saved; you don't need to restart Valheim or rejoin the world",
    "",
    "Show Hints = true ## Lists the keys and how many each crafts under the Craft button, true or false",
    "",
    "## The game raises a crafting skill by at most one level per batch, however many crafts are in it, and throws",
    "## away the rest of the experience - with Full Experience on, a batch gives the experience of crafting each one",
    "## separately, so a large batch can raise the skill several levels",
    "## It isn't needed when One At A Time is true, since each craft then gives its own experience",
    "Full Experience = true ## true or false",
    "",
    "## With One At A Time on, a batch crafts its items one after another, each going into your inventory as it's done,",
    "## instead of all of them at the end - the batch takes as long either way, drops what you can't carry on the",
    "## ground, and stops early when it's canceled or you run out of materials",
    "One At A Time = true ## true or false",
    "",
    "## Hold a key while pressing Craft to craft more than one at a time. Each line is: Key = Stack/All/number",
    "## Key is a Unity KeyCode name, e.g. LeftControl, LeftAlt or LeftShift - either side of Ctrl, Shift, Alt and Command counts",
    "## Stack crafts as many as fit in one inventory slot",
    "## All crafts as many as you have the materials for, dropping what you can't carry on the ground",
    $"## A number crafts that many, up to {MaxCount}",
    "## When more than one key is held, the first line wins",
    "",
    "LeftControl = Stack",
    "LeftAlt = All"
  };

  ///<summary>The keys and how each one crafts, in the order they're held in</summary>
  public static readonly List<CraftKey> Keys = new List<CraftKey>();
}

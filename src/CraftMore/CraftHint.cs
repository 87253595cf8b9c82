using System.Text;
using TMPro;
using UnityEngine;

namespace CraftMore;

///<summary>What each key held crafts, drawn under the Craft button: "LeftControl: Stack (10)   LeftAlt: All (55)".
///The number in brackets is how many of the recipe's item it gives, not the key's setting</summary>
internal static class CraftHint
{
  private const float FontScale = 0.55f;

  ///<summary>Between two keys' segments</summary>
  private const string Separator = "   ";

  ///<summary>Space between the Craft button and the label</summary>
  private const float Gap = 4f;

  private static TextMeshProUGUI label;

  ///<summary>The game's own button whose key gets a segment of its own</summary>
  private const string GameButton = "AltPlace";

  /// <summary>Builds a string to represent stack and multicraft modes and amounts then places it under craft button</summary>
  public static void Update(InventoryGui gui, Player player)
  {
    var recipe = gui.m_selectedRecipe.Recipe;
    if
    (
      !CraftConfig.ShowHints
      || recipe == null
      || gui.m_selectedRecipe.ItemData != null
      || CraftConfig.Keys.Count <= 0
      || ZInput.IsGamepadActive()
    )
    {
      if (label != null) label.gameObject.SetActive(false);
      return;
    }
    if (label == null)
    {
      label = CreateLabel(gui);
      if (label == null) return;
    }
    builder.Clear();
    //the game button's key comes first, unless none is bound or one of the keys already names it
    var baseKey = GetGameKeyName();
    var baseWrote = baseKey != null && Craft.DefaultAmount > 0;
    if (baseWrote)
    {
      //(N) = items crafted = craft count × recipe's items per craft
      var items = Craft.DefaultAmount * Mathf.Max(recipe.m_amount, 1);
      builder.Append(baseKey).Append(": x").Append(Craft.DefaultAmount).Append(" (").Append(items).Append(')');
    }
    var baseValue = baseWrote ? Craft.DefaultAmount : -1;
    //the stack amount is per recipe like the multicraft one, but only needed by the key set to Stack
    var stackValue = -1;
    foreach (var craftKey in CraftConfig.Keys)
    {
      if (craftKey.Mode != CraftMode.Stack) continue;
      stackValue = Craft.GetStackAmount(recipe);
      break;
    }
    foreach (var craftKey in CraftConfig.Keys)
    {
      var count = Craft.GetCraftCount(craftKey, recipe, player);
      //holding a key down that crafts nothing extra is the same as not holding it
      if (craftKey.Mode == CraftMode.Stack && (count == baseValue || count <= 1)) continue;
      //All that matches the game button or the stack says nothing new
      if (craftKey.Mode == CraftMode.All && (count == baseValue || count == stackValue)) continue;
      if (builder.Length > 0) builder.Append(Separator);
      var items = count * Mathf.Max(recipe.m_amount, 1);
      builder.Append(GetKeyName(craftKey.Key)).Append(": ").Append(GetModeName(craftKey)).Append(" (").Append(items).Append(')');
    }
    var text = builder.ToString();
    if (label.text != text) label.text = text;
    label.gameObject.SetActive(true);
  }

  /// <summary>Creates the label to display the info we want</summary>
  private static TextMeshProUGUI CreateLabel(InventoryGui gui)
  {
    var buttonText = gui.m_craftButton.GetComponentInChildren<TMP_Text>(true);
    if (buttonText == null) return null;
    var go = new GameObject("CraftMoreHint", typeof(RectTransform));
    go.transform.SetParent(gui.m_craftButton.transform, false);
    var rect = (RectTransform)go.transform;
    rect.anchorMin = new Vector2(0f, 0f);
    rect.anchorMax = new Vector2(1f, 0f);
    rect.pivot = new Vector2(0.5f, 1f);
    rect.anchoredPosition = new Vector2(0f, -Gap);
    rect.sizeDelta = new Vector2(0f, 30f);
    var text = go.AddComponent<TextMeshProUGUI>();
    text.font = buttonText.font;
    text.fontSharedMaterial = buttonText.fontSharedMaterial;
    text.fontSize = (buttonText.enableAutoSizing ? buttonText.fontSizeMax : buttonText.fontSize) * FontScale;
    text.color = Color.white;
    text.alignment = TextAlignmentOptions.Top;
    text.textWrappingMode = TextWrappingModes.NoWrap;
    text.overflowMode = TextOverflowModes.Overflow;
    text.raycastTarget = false;
    return text;
  }

  ///<summary>The name of the key the game's button is bound to, null on a gamepad, when it's unbound or when one of the
  ///configured keys is the same key</summary>
  private static string GetGameKeyName()
  {
    var button = ZInput.instance?.GetButtonDef(GameButton);
    if (button == null || button.Source == MappingSource.Joypad
      || button.ButtonAction.bindings.Count == 0) return null;
    var path = button.ButtonAction.bindings[0].effectivePath;
    if (string.IsNullOrEmpty(path)) return null;
    var last = NormalizeKey(path.Substring(path.LastIndexOf('/') + 1));
    foreach (var craftKey in CraftConfig.Keys)
      if (NormalizeKey(craftKey.Key.ToString()) == last) return null; //one of ours, already its own segment
    switch (last)
    {
      case "control": return "Ctrl";
      case "shift": return "Shift";
      case "alt": return "Alt";
      case "command": return "Cmd";
      default: return Localization.instance.Localize(ZInput.instance.GetBoundKeyString(GameButton, true));
    }
  }

  ///<summary><paramref name="name"/> lower-cased with Left/Right dropped and Ctrl/Meta spelled control/command, so the
  ///several names a key goes under match</summary>
  private static string NormalizeKey(string name)
  {
    var key = name.ToLowerInvariant().Replace("left", "").Replace("right", "");
    return key switch
    {
      "ctrl" => "control",
      "meta" => "command",
      _ => key,
    };
  }

  ///<summary>How many one tap of a key crafts: Stack, All, or the number</summary>
  private static string GetModeName(CraftKey craftKey) => craftKey.Mode switch
  {
    CraftMode.Stack => "Stack",
    CraftMode.All => "All",
    _ => "x" + craftKey.Count,
  };

  /// <summary>A KeyCode's name, "Ctrl"/"Shift"/"Alt" for the L and R pairs</summary>
  private static string GetKeyName(KeyCode key) => key switch
  {
    KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
    KeyCode.LeftShift or KeyCode.RightShift => "Shift",
    KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
    KeyCode.LeftCommand or KeyCode.RightCommand => "Cmd",
    _ => key.ToString(),
  };
  private static readonly StringBuilder builder = new StringBuilder();
}

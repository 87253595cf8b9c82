// Stand-in for the game's player (Character, Player, Skills), its input (ZInput, with the keys a run
// holds), the world's global keys (ZoneSystem) and the small types beside them. No network, no world
// to walk in: the player stands still at a crafting station the run picks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Character : MonoBehaviour
{
    public readonly Skills m_skills = new Skills();

    public void RaiseSkill(Skills.SkillType skill, float value) => m_skills.Raise(skill, value);
}

public class Skills
{
    public enum SkillType { None, Crafting }

    private readonly Dictionary<SkillType, (int level, float progress)> skills = new Dictionary<SkillType, (int, float)>();

    public int GetLevel(SkillType skill) => skills.GetValueOrDefault(skill).level;

    /// <summary>Level N takes N + 1 points; one gain raises at most one level and what is left of it is lost</summary>
    internal void Raise(SkillType skill, float value)
    {
        var (level, progress) = skills.GetValueOrDefault(skill);
        progress += value;
        skills[skill] = progress >= level + 1 ? (level + 1, 0f) : (level, progress);
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Inventory m_inventory = new Inventory(8);
    public CraftingStation m_currentStation;
    /// <summary>The no-cost cheat</summary>
    public bool m_noCraftCost;

    private void Awake() => m_localPlayer = this;

    public bool NoCostCheat() => m_noCraftCost;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public Inventory GetInventory() => m_inventory;

    /// <summary>Whether the inventory holds each material amount times; with only one ingredient
    /// needed, any one of them</summary>
    public bool HaveRequirements(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (var requirement in piece.m_resources)
        {
            if (requirement.m_resItem == null) continue;
            var have = m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) >= requirement.GetAmount(qualityLevel) * amount;
            if (piece.m_requireOnlyOneIngredient && have) return true;
            if (!piece.m_requireOnlyOneIngredient && !have) return false;
        }
        return !piece.m_requireOnlyOneIngredient;
    }

    public void ConsumeResources(Recipe recipe, int amount)
    {
        foreach (var requirement in recipe.m_resources)
        {
            if (requirement.m_resItem == null) continue;
            var name = requirement.m_resItem.m_itemData.m_shared.m_name;
            var need = requirement.GetAmount(1) * amount;
            if (recipe.m_requireOnlyOneIngredient && m_inventory.CountItems(name) < need) continue;
            m_inventory.RemoveItem(name, need);
            if (recipe.m_requireOnlyOneIngredient) return;
        }
    }
}

public enum MappingSource { Keyboard, Joypad }

public class ZInput
{
    public static ZInput instance = new ZInput();
    /// <summary>The keys held, set by the run</summary>
    public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
    public static bool GamepadActive;
    /// <summary>The game's buttons and their keys</summary>
    public static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode> { ["AltPlace"] = KeyCode.LeftShift };

    public static bool GetKey(KeyCode key) => Held.Contains(key);

    public static bool GetButton(string name) => Buttons.TryGetValue(name, out var key) && Held.Contains(key);

    public static bool IsGamepadActive() => GamepadActive;

    /// <summary>The button's action bound at a path such as &lt;Keyboard&gt;/leftCtrl, null for no such button</summary>
    public ButtonDef GetButtonDef(string name)
    {
        if (!Buttons.TryGetValue(name, out var key)) return null;
        var control = key.ToString().Replace("Control", "Ctrl").Replace("Command", "Meta");
        return new ButtonDef
        {
            Source = GamepadActive ? MappingSource.Joypad : MappingSource.Keyboard,
            ButtonAction = new InputAction("<Keyboard>/" + char.ToLowerInvariant(control[0]) + control.Substring(1))
        };
    }

    public string GetBoundKeyString(string name, bool emptyIfNotBound)
        => Buttons.TryGetValue(name, out var key) ? key.ToString() : "";

    public class ButtonDef
    {
        public MappingSource Source;
        public InputAction ButtonAction;
    }
}

public enum GlobalKeys { NoCraftCost }

public class ZoneSystem
{
    public static ZoneSystem instance = new ZoneSystem();
    private readonly HashSet<GlobalKeys> globalKeys = new HashSet<GlobalKeys>();

    public bool GetGlobalKey(GlobalKeys key) => globalKeys.Contains(key);

    public void SetGlobalKey(GlobalKeys key) => globalKeys.Add(key);
}

public class Game : MonoBehaviour
{
    public static int m_worldLevel;
}

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class Localization
{
    public static Localization instance = new Localization();

    /// <summary>The stand-in has one language, and its texts are already in it</summary>
    public string Localize(string text) => text;
}

// Stand-in for the game's crafting screen (InventoryGui), its progress bar, the effects it plays, the
// crafting stations and recipes. It does the plain game's part and nothing more: Craft starts a craft,
// UpdateRecipe runs its timer, DoCrafting adds the result, takes the materials and raises the skill.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

/// <summary>The recipe picked in the screen's list; ItemData is set when it upgrades that item</summary>
public struct RecipeSelection
{
    public Recipe Recipe;
    public ItemDrop.ItemData ItemData;
}

public class InventoryGui : MonoBehaviour
{
    public float m_craftDuration = 1f;
    public int m_multiCraftAmount = 5;
    public float m_multiCraftDuration = 5f;
    /// <summary>Negative while idle, 0 when a craft starts, then the seconds it has run</summary>
    public float m_craftTimer = -1f;
    public bool m_multiCrafting;
    public Recipe m_craftRecipe;
    public RecipeSelection m_selectedRecipe;
    public GuiBar m_craftProgressBar;
    public EffectList m_craftItemEffects = new EffectList { m_name = "crafting screen" };
    public RectTransform m_craftButton;
    private TMP_Text craftButtonText;

    private void Awake()
    {
        m_craftButton = (RectTransform)new GameObject("CraftButton", typeof(RectTransform)).transform;
        m_craftButton.SetParent(transform, false);
        var text = new GameObject("Text", typeof(RectTransform));
        text.transform.SetParent(m_craftButton, false);
        craftButtonText = text.AddComponent<TextMeshProUGUI>();
        m_craftProgressBar = new GameObject("CraftProgress").AddComponent<GuiBar>();
        m_craftProgressBar.transform.SetParent(transform, false);
    }

    public void Show() => gameObject.SetActive(true);

    // The patched methods are never inlined into their callers, so that the patches always run.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        var recipe = m_selectedRecipe.Recipe;
        var player = Player.m_localPlayer;
        if (recipe == null || player == null) return;
        m_craftRecipe = recipe;
        m_multiCrafting = ZInput.GetButton("AltPlace");
        var amount = m_multiCrafting ? m_multiCraftAmount : 1;
        if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)
            && !player.HaveRequirements(recipe, false, 1, amount)) return;
        if (!player.GetInventory().CanAddItem(recipe.m_item.gameObject, recipe.m_amount * amount)) return;
        m_craftTimer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        craftButtonText.text = ZInput.GetButton("AltPlace") ? "Craft x" + m_multiCraftAmount : "Craft";
        if (m_craftTimer < 0f) return;
        var duration = m_multiCrafting ? m_multiCraftDuration : m_craftDuration;
        m_craftTimer += dt;
        m_craftProgressBar.SetMaxValue(duration);
        m_craftProgressBar.SetValue(m_craftTimer);
        if (m_craftTimer < duration) return;
        DoCrafting(player);
        m_craftTimer = -1f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        var recipe = m_craftRecipe;
        var amount = m_multiCrafting ? m_multiCraftAmount : 1;
        var free = player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
        var inventory = player.GetInventory();
        if (!inventory.CanAddItem(recipe.m_item.gameObject, recipe.m_amount * amount)) return;
        inventory.AddItem(recipe.m_item.gameObject.name, recipe.m_amount * amount, 1, 0, 1L, player.gameObject.name,
            new Vector2i(-1, -1), free, false, false);
        if (!free) player.ConsumeResources(recipe, amount);
        player.RaiseSkill(Skills.SkillType.Crafting, amount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftCancelPressed() => m_craftTimer = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_craftTimer = -1f;
        gameObject.SetActive(false);
    }
}

public class GuiBar : MonoBehaviour
{
    private float m_maxValue = 1f;
    private float m_value;
    private float m_smoothValue;

    public void SetMaxValue(float max) => m_maxValue = max;

    public void SetValue(float value)
    {
        m_value = value;
        m_smoothValue = Mathf.Clamp01(value / m_maxValue);
    }

    public override string ToString() => $"{m_value:0.###} of {m_maxValue:0.###} ({m_smoothValue:0%})";
}

/// <summary>Plays nothing: records each time it is played where a run reads it</summary>
public class EffectList
{
    public static readonly List<string> Played = new List<string>();
    public string m_name;

    public void Create(Vector3 basePos, Quaternion baseRot) => Played.Add(m_name);
}

public class CraftingStation : MonoBehaviour
{
    public EffectList m_craftItemEffects;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;

        public int GetAmount(int qualityLevel) => m_amount;
    }
}

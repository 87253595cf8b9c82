/*
 * Hooks the craft button, the crafting step, cancel and hide. A press sizes the craft and arms
 * dropping before the game handles it, then queues a batch afterwards. Crafting routes item adding
 * and skill gain through Craft, and cancel and hide end any batch.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CraftMore
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    public static class OnCraftPressedPatch
    {
        private static void Prefix(InventoryGui __instance)
        {
            // Runs before the game reads the amount, so the press starts at the key's size.
            Craft.StartCraft(__instance, Craft.ApplyAmount(__instance));
        }

        private static void Postfix(InventoryGui __instance)
        {
            Craft.QueueBatch(__instance);
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Craft.ReplaceButtonAndCanAddItem(instructions);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
    public static class DoCraftingPatch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // The ten-parameter AddItem overload is matched exactly, and other overloads are left
            // untouched.
            var original = AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem),
                new[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(Vector2i), typeof(bool), typeof(bool), typeof(bool) });
            instructions = Craft.ReplaceButtonAndCanAddItem(instructions);
            instructions = Craft.ReplaceCalls(instructions, original,
                AccessTools.Method(typeof(Craft), nameof(Craft.AddItem)));

            // Every RaiseSkill call in the crafting step goes through Craft.RaiseSkill.
            return Craft.ReplaceCalls(instructions,
                AccessTools.Method(typeof(Character), nameof(Character.RaiseSkill)),
                AccessTools.Method(typeof(Craft), nameof(Craft.RaiseSkill)));
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftCancelPressed))]
    public static class OnCraftCancelPressedPatch
    {
        private static void Prefix()
        {
            Craft.StopBatch();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    public static class HidePatch
    {
        private static void Prefix()
        {
            Craft.StopBatch();
        }
    }
}

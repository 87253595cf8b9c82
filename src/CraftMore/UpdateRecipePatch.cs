/*
 * Runs around the crafting screen's per-update recipe refresh. The amount is reapplied only while
 * idle, then the batch is advanced and its progress drawn, and GetButton calls are redirected.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace CraftMore
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
    public static class UpdateRecipePatch
    {
        private static void Prefix(InventoryGui __instance)
        {
            // Skipped during a craft so that a key change can't resize it.
            if (__instance.m_craftTimer < 0f) Craft.ApplyAmount(__instance);
        }

        private static void Postfix(InventoryGui __instance, Player player)
        {
            Craft.ContinueBatch(__instance, player);
            Craft.ShowBatchProgress(__instance);
            CraftHint.Update(__instance, player);
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Craft.ReplaceCalls(instructions,
                AccessTools.Method(typeof(ZInput), "GetButton"),
                AccessTools.Method(typeof(Craft), nameof(Craft.GetButton)));
        }
    }
}

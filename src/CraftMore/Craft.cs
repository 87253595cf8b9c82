/*
 * Resizes the crafting screen's multi-craft according to held modifier keys, and runs the optional
 * one-at-a-time batches and overflow dropping. ApplyAmount picks the amount and scales the
 * duration from the game's first-seen defaults. StartCraft and ContinueBatch set dropExtra, which
 * the patched CanAddItem and AddItem read while the game adds the result. QueueBatch splits a
 * started multi-craft into single crafts, and ContinueBatch restarts one whenever the timer goes
 * idle. ShowBatchProgress stretches the bar over the whole batch. ReplaceCalls swaps the game's
 * calls for these static methods inside patched methods.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CraftMore
{
    internal static class Craft
    {
        /// <summary>
        /// Stays -1 until ApplyAmount first runs. After that it and defaultDuration hold the game's
        /// own multi-craft amount and duration, which are the base for all scaling.
        /// </summary>
        private static int defaultAmount = -1;
        public static int DefaultAmount => defaultAmount;
        private static float defaultDuration;
        /// <summary>
        /// While set, CanAddItem always passes and AddItem drops what doesn't fit instead of
        /// refusing the craft.
        /// </summary>
        private static bool dropExtra;
        /// <summary>
        /// Crafts left to start after the running one. batchCrafts is the batch total, and 0 when
        /// no batch is active.
        /// </summary>
        private static int queuedCrafts;
        private static int batchCrafts;

        public static void QueueBatch(InventoryGui gui)
        {
            queuedCrafts = batchCrafts = 0;

            // Only a fresh multi-craft of more than one item is converted, and only when
            // OneAtATime is on. The counters are cleared first, so a plain craft ends any old
            // batch.
            if (!CraftConfig.OneAtATime || gui.m_craftTimer != 0f || !gui.m_multiCrafting || gui.m_multiCraftAmount <= 1) return;

            // Example: a press for 5 sets batchCrafts to 5 and queues 4, and the craft the game
            // already started is cut to one item with one item's duration.
            batchCrafts = gui.m_multiCraftAmount;
            queuedCrafts = batchCrafts - 1;
            gui.m_multiCraftAmount = 1;
            gui.m_multiCraftDuration = GetSingleDuration();
        }

        public static void ContinueBatch(InventoryGui gui, Player player)
        {
            // Acts only when crafts are queued and no craft is running, shown by a negative timer.
            if (queuedCrafts <= 0 || gui.m_craftTimer >= 0f) return;

            Recipe recipe = gui.m_craftRecipe;
            if (recipe == null)
            {
                queuedCrafts = 0;
                return;
            }

            // The batch ends once one more craft can't be paid, unless costs are waived.
            if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) && !player.HaveRequirements(recipe, false, 1))
            {
                queuedCrafts = 0;
                return;
            }

            queuedCrafts--;
            // Follow-up crafts always drop overflow, whatever mode started the batch.
            dropExtra = true;
            gui.m_multiCrafting = true;
            gui.m_multiCraftAmount = 1;
            gui.m_multiCraftDuration = GetSingleDuration();
            // Restarting the timer at 0 marks a craft as running. This also keeps
            // ShowBatchProgress from clearing the batch in the same update.
            gui.m_craftTimer = 0f;

            var station = player.GetCurrentCraftingStation();
            // Station recipes play the station's effect, which is skipped when no station is
            // current. Other recipes play the screen's own effect.
            if (recipe.m_craftingStation) { if (station) station.m_craftItemEffects.Create(player.transform.position, Quaternion.identity); }
            else gui.m_craftItemEffects.Create(player.transform.position, Quaternion.identity);
        }

        public static void StopBatch()
        {
            queuedCrafts = batchCrafts = 0;
        }

        /// <summary>
        /// Private GuiBar fields, read and written by reference.
        /// </summary>
        private static readonly AccessTools.FieldRef<GuiBar, float> barMaxValue = AccessTools.FieldRefAccess<GuiBar, float>("m_maxValue");
        private static readonly AccessTools.FieldRef<GuiBar, float> barSmoothValue = AccessTools.FieldRefAccess<GuiBar, float>("m_smoothValue");

        public static void ShowBatchProgress(InventoryGui gui)
        {
            // An idle timer means the batch is over, so its total is cleared.
            if (gui.m_craftTimer < 0f)
            {
                batchCrafts = 0;
                return;
            }
            if (batchCrafts <= 1) return;

            var bar = gui.m_craftProgressBar;
            float barMax = barMaxValue(bar);
            // Example: a batch of 5 with 3 still queued is on its second craft, so done is 1. With
            // barMax 2 and timer 0.5 the bar shows 2.5 of 10, capped at the batch maximum.
            int done = batchCrafts - queuedCrafts - 1;
            float max = barMax * batchCrafts;
            float value = Mathf.Min(barMax * done + gui.m_craftTimer, max);
            barMaxValue(bar) = max;
            bar.SetValue(value);
            // The smooth value is set to the same fraction, kept within 0..1.
            barSmoothValue(bar) = Mathf.Clamp01(value / max);
        }

        private static float GetSingleDuration()
        {
            // The game's default duration per item. The Max guards against a default amount below
            // 1.
            return defaultDuration / Mathf.Max(defaultAmount, 1);
        }

        private static bool IsKeyHeld(KeyCode key)
        {
            var other = GetOtherSide(key);
            // Either side of a modifier counts, so a LeftShift binding also accepts RightShift.
            // Other keys have no pair.
            return ZInput.GetKey(key) || (other != KeyCode.None && ZInput.GetKey(other));
        }

        private static KeyCode GetOtherSide(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftControl: return KeyCode.RightControl;
                case KeyCode.RightControl: return KeyCode.LeftControl;
                case KeyCode.LeftAlt: return KeyCode.RightAlt;
                case KeyCode.RightAlt: return KeyCode.LeftAlt;
                case KeyCode.LeftShift: return KeyCode.RightShift;
                case KeyCode.RightShift: return KeyCode.LeftShift;
                case KeyCode.LeftCommand: return KeyCode.RightCommand;
                case KeyCode.RightCommand: return KeyCode.LeftCommand;
            }
            return KeyCode.None;
        }

        private static CraftKey GetHeldKey()
        {
            // The first held key in CraftConfig.Keys wins, so list order sets priority between
            // overlapping bindings.
            foreach (var key in CraftConfig.Keys)
            {
                if (IsKeyHeld(key.Key)) return key;
            }
            return null;
        }

        public static bool GetButton(string name)
        {
            // Makes patched game code see AltPlace as held whenever any craft key is held.
            return ZInput.GetButton(name) || name == "AltPlace" && GetHeldKey() != null;
        }

        public static int GetStackAmount(Recipe recipe)
        {
            int itemAmount = Mathf.Max(recipe.m_amount, 1);
            int maxStack = recipe.m_item.m_itemData.m_shared.m_maxStackSize;
            // Example: max stack 50 and recipe amount 3 gives 16 crafts. An amount of 0 counts as
            // 1, and the result is at least 1.
            return Mathf.Max(maxStack / itemAmount, 1);
        }

        // Doubles until the requirement fails, then binary searches how much the inventory allows.
        private static int GetAllAmount(Recipe recipe, Player player)
        {
            // When nothing is charged, the count falls back to one stack.
            if (player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) || IsFree(recipe))
                return GetStackAmount(recipe);

            // Returns 0 when even one craft can't be paid, and ApplyAmount raises that to 1.
            if (!player.HaveRequirements(recipe, false, 1)) return 0;

            int ok = 1;
            int fail = 2;
            // The last argument to HaveRequirements is the craft count being tested.
            while (fail <= CraftConfig.MaxCount && player.HaveRequirements(recipe, false, 1, fail))
            {
                ok = fail;
                fail *= 2;
            }

            // The cap keeps the result at or below 10000. Example: materials for 13 pass at 2, 4
            // and 8 and fail at 16. The search then tries 12 (ok), 14 (fail) and 13 (ok), and
            // returns 13.
            fail = Mathf.Min(fail, CraftConfig.MaxCount + 1);
            while (fail - ok > 1)
            {
                int middle = (ok + fail) / 2;
                if (player.HaveRequirements(recipe, false, 1, middle)) ok = middle;
                else fail = middle;
            }

            return ok;
        }

        private static bool IsFree(Recipe recipe)
        {
            // Entries without an item are ignored. For only-one-ingredient recipes, a single
            // zero-cost entry makes the recipe free. Otherwise every entry must cost nothing, so
            // an empty list counts as free.
            bool anyFree = false;
            bool allFree = true;
            foreach (var requirement in recipe.m_resources)
            {
                if (requirement.m_resItem == null) continue;

                if (requirement.GetAmount(1) <= 0) anyFree = true;
                else allFree = false;
            }

            if (recipe.m_requireOnlyOneIngredient) return anyFree;
            else return allFree;
        }

        public static int GetCraftCount(CraftKey craftKey, Recipe recipe, Player player)
        {
            switch (craftKey.Mode)
            {
                case CraftMode.Stack: return GetStackAmount(recipe);
                case CraftMode.All: return GetAllAmount(recipe, player);
                // Count mode, and any other mode, uses the key's fixed Count.
                default: return craftKey.Count;
            }
        }

        public static CraftKey ApplyAmount(InventoryGui gui)
        {
            if (defaultAmount < 0)
            {
                // Captures the game's values once, before any change, so later calls always scale
                // from the originals.
                defaultAmount = gui.m_multiCraftAmount;
                defaultDuration = gui.m_multiCraftDuration;
            }

            var key = GetHeldKey();
            var recipe = gui.m_selectedRecipe.Recipe;
            var player = Player.m_localPlayer;
            int amount = defaultAmount;
            if (key != null && recipe != null && player != null)
                amount = Mathf.Max(GetCraftCount(key, recipe, player), 1);

            gui.m_multiCraftAmount = amount;
            // Duration scales linearly: a default of 3 s for 1 item and an amount of 10 gives 30
            // s.
            gui.m_multiCraftDuration = defaultDuration * amount / Mathf.Max(defaultAmount, 1);
            return key;
        }

        public static void StartCraft(InventoryGui gui, CraftKey craftKey)
        {
            // Overflow dropping is armed only for All mode with a selected recipe that has no
            // ItemData. Any other press clears it.
            dropExtra = craftKey != null && craftKey.Mode == CraftMode.All && gui.m_selectedRecipe.ItemData == null;
        }

        public static bool CanAddItem(Inventory inventory, GameObject prefab, int stack)
        {
            return dropExtra || inventory.CanAddItem(prefab, stack);
        }

        public static ItemDrop.ItemData AddItem(Inventory inventory, string name, int stack, int quality, int variant, long crafterID, string crafterName,
            Vector2i position, bool cheated, bool pickedUp, bool dropIfFullInv)
        {
            // Without dropExtra, or when the prefab or its ItemDrop is missing, the game's own
            // AddItem runs unchanged.
            var prefab = dropExtra ? ObjectDB.instance.GetItemPrefab(name) : null;
            var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (itemDrop == null)
                return inventory.AddItem(name, stack, quality, variant, crafterID, crafterName, position, cheated, pickedUp, dropIfFullInv);

            int freeSpace = GetFreeSpace(inventory, itemDrop.m_itemData.m_shared, quality);
            // Example: 30 crafted with room for 20 adds 20 and drops 10. The returned item is the
            // added stack, or the last dropped one when nothing fit.
            int added = Mathf.Min(stack, freeSpace);
            ItemDrop.ItemData item = null;
            if (added > 0) item = inventory.AddItem(name, added, quality, variant, crafterID, crafterName, position, cheated, pickedUp, dropIfFullInv);
            if (stack > added)
            {
                var dropped = Drop(itemDrop, stack - added, quality, variant, crafterID, crafterName, cheated);
                if (item == null) item = dropped;
            }

            return item;
        }

        public static void RaiseSkill(Character character, Skills.SkillType skill, float value)
        {
            if (!CraftConfig.FullExperience || value <= 1f)
            {
                character.RaiseSkill(skill, value);
                return;
            }

            int whole = Mathf.FloorToInt(value);
            // With FullExperience, a gain above 1 is applied as separate calls of 1 plus the
            // remainder, so 3.5 becomes three calls of 1 and one of 0.5.
            for (int i = 0; i < whole; i++) character.RaiseSkill(skill, 1f);
            if (value > whole) character.RaiseSkill(skill, value - whole);
        }

        private static int GetFreeSpace(Inventory inventory, ItemDrop.ItemData.SharedData shared, int quality)
        {
            // Space is the empty slots times the max stack, plus what matching stacks (same name,
            // quality and world level) can still take. Two empty slots, max 50 and a stack of 45
            // give 105.
            int free = inventory.GetEmptySlots() * shared.m_maxStackSize;
            foreach (var item in inventory.GetAllItems())
            {
                if (item.m_shared.m_name == shared.m_name && item.m_quality == quality && item.m_worldLevel == Game.m_worldLevel)
                    free += Mathf.Max(shared.m_maxStackSize - item.m_stack, 0);
            }

            return free;
        }

        private static ItemDrop.ItemData Drop(ItemDrop itemDrop, int amount, int quality, int variant, long crafterID, string crafterName, bool cheated)
        {
            var player = Player.m_localPlayer;
            // Drops land one unit ahead of and above the local player.
            var position = player.transform.position + player.transform.forward + Vector3.up;
            int maxStack = Mathf.Max(itemDrop.m_itemData.m_shared.m_maxStackSize, 1);

            ItemDrop.ItemData item = null;
            while (amount > 0)
            {
                item = itemDrop.m_itemData.Clone();
                item.m_dropPrefab = itemDrop.gameObject;
                // Splits the amount into stacks no larger than the max, so 120 at max 50 drops 50,
                // 50 and 20. Each copy gets full durability, and the last one is returned.
                item.m_stack = Mathf.Min(amount, maxStack);
                item.m_quality = quality;
                item.m_variant = variant;
                item.m_durability = item.GetMaxDurability();
                item.m_crafterID = crafterID;
                item.m_crafterName = crafterName;
                item.m_worldLevel = (byte)Game.m_worldLevel;
                item.m_cheated = cheated;
                ItemDrop.DropItem(item, item.m_stack, position, Quaternion.identity);
                amount -= item.m_stack;
            }

            return item;
        }

        public static IEnumerable<CodeInstruction> ReplaceCalls(IEnumerable<CodeInstruction> instructions, MethodInfo original, MethodInfo replacement)
        {
            foreach (var instruction in instructions)
            {
                // Calls and virtual calls alike become a static call, so the replacement must take
                // the instance first and then the original arguments.
                if (instruction.Calls(original))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = replacement;
                }

                yield return instruction;
            }
        }

        public static IEnumerable<CodeInstruction> ReplaceButtonAndCanAddItem(IEnumerable<CodeInstruction> instructions)
        {
            instructions = ReplaceCalls(instructions,
                AccessTools.Method(typeof(ZInput), "GetButton"),
                AccessTools.Method(typeof(Craft), nameof(GetButton)));

            // The two-argument CanAddItem overload is the one replaced.
            return ReplaceCalls(instructions,
                AccessTools.Method(typeof(Inventory), nameof(Inventory.CanAddItem), new[] { typeof(GameObject), typeof(int) }),
                AccessTools.Method(typeof(Craft), nameof(CanAddItem)));
        }
    }
}

/*
 * Checks how held keys size a craft and how it then runs. Craft counts are read by pressing Craft
 * in the world with keys held, or through Craft.GetCraftCount for the All mode. They cover the
 * cap, free crafts, drops when the inventory cannot hold the result, crafting one at a time,
 * stopping a batch, the progress bar and skill gains.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace CraftMore.Tests
{
    public class CraftingTests : WorldTest
    {
        [Fact]
        public void HeldKeysSizeTheCraftAndItsDuration()
        {
            Configure("One At A Time = false", "LeftAlt = All", "F = 7", "LeftControl = Stack");
            Run("give Wood 50", "give Resin 33", "select Torch");
            // F alone gives its own count of 7.
            Assert.Equal(7, CraftWith("F"));
            // The batch of 7 lasts 7 seconds, one for each torch.
            Assert.Equal(7f, World.Gui.m_multiCraftDuration);
            Run("wait 7");
            Assert.Equal(7, Count("Torch"));
            // With F and LeftAlt both held, the craft comes out at All's 26, the resin left after
            // 7 torches (33 - 7) and below the 43 wood, not at F's 7.
            Assert.Equal(26, CraftWith("F", "LeftAlt"));
            // RightControl counts as the configured LeftControl and gives one torch stack of 20.
            Assert.Equal(20, CraftWith("RightControl"));
            // LeftShift has no line here, so 5 is the game's own multi-craft amount for that key.
            Assert.Equal(5, CraftWith("LeftShift"));
            Assert.Equal(1, CraftWith());
        }

        [Fact]
        public void AllCountsWhatTheMaterialsPayUpToTheCap()
        {
            var torch = World.Recipes["Torch"];
            Assert.Equal(0, All(torch));
            Run("give Wood 13", "give Resin 50");
            Assert.Equal(13, All(torch));
            torch.m_requireOnlyOneIngredient = true;
            // With one ingredient enough, the larger supply decides: 50 resin rather than 13 wood.
            Assert.Equal(50, All(torch));
            // A 300-slot inventory holds the 15000 wood, so the 10000 cap is what stops the count.
            World.Player.m_inventory = new Inventory(300);
            Run("give Wood 15000");
            Assert.Equal(10000, All(torch));
        }

        [Fact]
        public void AllWithNothingChargedCraftsOneStack()
        {
            var torch = World.Recipes["Torch"];
            World.Player.m_noCraftCost = true;
            Assert.Equal(20, All(torch));
            World.Player.m_noCraftCost = false;
            ZoneSystem.instance.SetGlobalKey(GlobalKeys.NoCraftCost);
            Assert.Equal(20, All(torch));
            ZoneSystem.instance = new ZoneSystem();
            torch.m_resources = new[] { new Piece.Requirement { m_resItem = World.Recipes["Club"].m_item, m_amount = 0 }, torch.m_resources[1] };
            // The first requirement asks for none, but resin is still needed and the inventory is
            // empty, so the count is 0.
            Assert.Equal(0, All(torch));
            torch.m_requireOnlyOneIngredient = true;
            // Once one ingredient is enough, the free requirement pays alone, and as with a free
            // craft one stack of 20 is made.
            Assert.Equal(20, All(torch));
            torch.m_resources = new Piece.Requirement[0];
            torch.m_requireOnlyOneIngredient = false;
            Assert.Equal(20, All(torch));
        }

        [Fact]
        public void AllDropsWhatDoesNotFitInStacksOfAtMostTheMax()
        {
            Configure("One At A Time = false", "LeftAlt = All", "LeftControl = Stack");
            Run("give Wood 50", "give Resin 43", "give Torch 7", "give Stone 200", "select Torch");
            World.Player.GetInventory().AddItem("Torch", 15, 2, 0, 0L, "", new Vector2i(-1, -1), false, false, false);
            // With this inventory the game refuses a Stack craft.
            Assert.Equal(0, CraftWith("LeftControl"));
            World.Gui.m_selectedRecipe.ItemData = new ItemDrop.ItemData();
            // With ItemData set on the selected recipe, All is refused as well.
            Assert.Equal(0, CraftWith("LeftAlt"));
            World.Gui.m_selectedRecipe.ItemData = null;
            Assert.Equal(43, CraftWith("LeftAlt"));
            Run("wait 43");
            Assert.Equal(new[] { 20, 15 }, World.Player.GetInventory().GetAllItems().Where(item => item.m_shared.m_name == "Torch").Select(item => item.m_stack));
            // Of the 43 crafted, 13 fill the 7-torch stack to 20, the stack of 15 takes none, and
            // the other 30 are dropped at one point in stacks of at most 20, first 20 and then 10.
            Assert.Equal(new[] { "20 at (0, 1, 1)", "10 at (0, 1, 1)" }, ItemDrop.Dropped.Select(drop => $"{drop.item.m_stack} at {drop.position}"));
        }

        [Fact]
        public void OneAtATimeCraftsEachIntoTheInventoryAndPlaysTheEffect()
        {
            Run("give Wood 50", "give Resin 50", "give Feather 10", "select Torch", "hold LeftControl", "craft", "wait 2");
            // Two seconds into a held-Ctrl batch, two torches are already in the inventory, one
            // for each craft.
            Assert.Equal(2, Count("Torch"));
            Run("cancel", "select Arrow", "craft", "wait 1");
            World.Player.m_currentStation = null;
            Run("wait 1");
            // Each arrow craft gives 10, so 20 means one craft before the station is cleared and
            // one after.
            Assert.Equal(20, Count("Arrow"));
            Assert.Equal(new[] { "crafting screen", "crafting screen", "workbench" }, EffectList.Played);
        }

        [Fact]
        public void ABatchStopsOnCancelOnHideAndWhenTheMaterialsRunOut()
        {
            Run("give Wood 50", "give Resin 50", "select Torch", "hold LeftControl", "craft", "wait 1", "cancel", "wait 2");
            Assert.Equal(1, Count("Torch"));
            Run("craft", "wait 1", "hide", "select Torch", "wait 2");
            Assert.Equal(2, Count("Torch"));
            Run("craft", "wait 1");
            // One resin is left, enough for a single torch, so 3 more seconds end the batch at 4.
            World.Player.GetInventory().RemoveItem("Resin", Count("Resin") - 1);
            Run("wait 3");
            Assert.Equal(4, Count("Torch"));
        }

        [Fact]
        public void TheBarSpansTheWholeBatch()
        {
            Run("give Wood 50", "give Resin 50", "select Torch", "hold LeftControl", "craft", "wait 2.5");
            // The bar's maximum is the whole 20-second batch, and 2.5 of 20 is 12.5%, shown as
            // 13%.
            Assert.Equal("2.5 of 20 (13%)", World.Gui.m_craftProgressBar.ToString());
        }

        [Fact]
        public void FullExperienceRaisesTheSkillSeveralLevels()
        {
            Configure("One At A Time = false", "Full Experience = false", "F = 10");
            Run("give Wood 50", "give Resin 50", "select Torch", "hold F", "craft", "wait 10");
            Assert.Equal(1, World.Player.m_skills.GetLevel(Skills.SkillType.Crafting));
            Run("set 1 - Crafting/Full Experience=true", "craft", "wait 10");
            Assert.Equal(4, World.Player.m_skills.GetLevel(Skills.SkillType.Crafting));

            var character = new GameObject("Character").AddComponent<Character>();
            Craft.RaiseSkill(character, Skills.SkillType.Crafting, 2.5f);
            character.RaiseSkill(Skills.SkillType.Crafting, 0.5f);
            // Craft.RaiseSkill is also called straight on a fresh character, next to the
            // character's own RaiseSkill.
            Assert.Equal(2, character.m_skills.GetLevel(Skills.SkillType.Crafting));
        }

        private int All(Recipe recipe) => Craft.GetCraftCount(new CraftKey(KeyCode.LeftAlt, CraftMode.All, 0), recipe, World.Player);

        /// <summary>Presses Craft holding just these keys: how many the craft makes, 0 when the game refuses it</summary>
        private int CraftWith(params string[] keys)
        {
            // Clears the keys held by earlier calls, so only the keys given here count.
            ZInput.Held.Clear();
            Run(keys.Select(key => "hold " + key).Append("cancel").Append("craft").ToArray());
            // A timer still at 0 means the craft never started.
            if (World.Gui.m_craftTimer != 0f) return 0;
            return World.Gui.m_multiCrafting ? World.Gui.m_multiCraftAmount : 1;
        }
    }
}

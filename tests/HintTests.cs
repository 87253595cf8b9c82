/*
 * Checks the label under the Craft button. It lists the game's multi-craft key first and then each
 * configured key, each with the items it would give. Keys that add nothing are left out, and the
 * whole label is hidden in some cases: no recipe selected, a gamepad in use, ItemData set on the
 * selected recipe, hints turned off, or no keys configured.
 */
using UnityEngine;
using Xunit;

namespace CraftMore.Tests
{
    public class HintTests : WorldTest
    {
        [Fact]
        public void ListsTheGamesKeyAndEachKeyWithTheItemsItGives()
        {
            Configure("LeftControl = Stack", "LeftAlt = All", "F = 3");
            Run("give Wood 50", "give Resin 13", "give Feather 30", "select Torch");
            Assert.Equal("Shift: x5 (5)   Ctrl: Stack (20)   Alt: All (13)   F: x3 (3)", Hint());
            Run("select Arrow");
            // An arrow craft gives 10, so each count is ten times the number of crafts.
            Assert.Equal("Shift: x5 (50)   Ctrl: Stack (100)   Alt: All (300)   F: x3 (30)", Hint());
        }

        [Fact]
        public void LeavesOutKeysThatAddNothing()
        {
            Run("give Wood 50", "give Resin 50", "select Club");
            // Club shows no Ctrl entry, and once crafting is free All drops out, since it would
            // give the same stack of 20.
            Assert.Equal("Shift: x5 (5)   Alt: All (10)", Hint());
            Run("select Torch");
            World.Player.m_noCraftCost = true;
            Assert.Equal("Shift: x5 (5)   Ctrl: Stack (20)", Hint());
            ZInput.Buttons["AltPlace"] = KeyCode.G;
            Assert.Equal("G: x5 (5)   Ctrl: Stack (20)", Hint());
            ZInput.Buttons["AltPlace"] = KeyCode.LeftControl;
            // When the game's key is bound to Ctrl, only the configured Ctrl entry stays.
            Assert.Equal("Ctrl: Stack (20)", Hint());
        }

        [Fact]
        public void HiddenWithoutHintsARecipeKeysOrAKeyboard()
        {
            Run("give Wood 5", "give Resin 5");
            Assert.Null(Hint());
            Run("select Torch");
            Assert.NotNull(Hint());
            ZInput.GamepadActive = true;
            Assert.Null(Hint());
            ZInput.GamepadActive = false;
            World.Gui.m_selectedRecipe.ItemData = new ItemDrop.ItemData();
            Assert.Null(Hint());
            World.Gui.m_selectedRecipe.ItemData = null;
            Run("set 1 - Crafting/Show Hints=false");
            Assert.Null(Hint());
            Configure("Show Hints = true");
            // With only Show Hints = true, the file has no key lines, so the label stays hidden.
            Assert.Null(Hint());
        }

        /// <summary>The label under the Craft button after a frame, null while it is hidden</summary>
        private string Hint()
        {
            World.Frame();
            return World.Hint;
        }
    }
}

/*
 * Drives crafting and the keep's recipe in a started game. Start opens a new save and waits one
 * second. Tests then send drag and tap commands and host.Click scene paths, and read results from
 * DataProvider, the single Recipe entity and a Board snapshot. FillKeep and Craft hold the input
 * sequences several tests share. Asserted amounts such as 90 gold after adding 100, or 48 gems
 * after buying resources, come from the costs in the starting data.
 */
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using Entitas;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class CraftingTests
    {
        private const string Panel = "MergeKingdomMain/crafting_panel_popup/";
        /// <summary>
        /// Prefix for rows of the crafting slot list; tests append the slot index and a child name,
        /// as in Slot + "0/slotButton".
        /// </summary>
        private const string Slot = Panel + "craftingItemSlotListContent/Content/ui.game.crafting_slots_list_items.";

        private static Host.Host Start()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1f);
            return host;
        }

        private static DataProvider Data()
        {
            return ServiceLocator.Instance.GetService<DataProvider>();
        }

        private static Entity Keep()
        {
            // The keep is the only entity with a Recipe component; Single throws if there are none
            // or several.
            return Pools.sharedInstance.game.GetEntities(GameMatcher.Recipe).Single();
        }

        private static int Ingredient(string id)
        {
            // Looks the ingredient up by id in the keep's recipe list and returns its amount, or 0
            // when the id is not listed.
            Ingredient ingredient = Keep().recipe.ingredients.Find(i => i.id == id);
            return ingredient == null ? 0 : ingredient.amount;
        }

        private static List<string> Board()
        {
            // Lists every placed object as "id@row,column". Entities without a grid or cell are
            // left out, so counts cover only what sits on the board.
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject)
                .Where(e => e.hasGrid && e.grid.cell != null)
                .Select(e => e.gameObject.id + "@" + e.grid.cell.row + "," + e.grid.cell.column).ToList();
        }

        private static void FillKeep(Host.Host host)
        {
            // Drops the items at (4,13), (6,13) and (10,13) on the keep at (2,13). Tests that call
            // this expect the recipe to be complete afterwards, since its state becomes COOLDOWN.
            host.Command("drag cell 4 13 cell 2 13");
            host.Command("drag cell 6 13 cell 2 13");
            host.Command("drag cell 10 13 cell 2 13");
        }

        private static void Craft(Host.Host host, bool buyResources)
        {
            // Opens the crafting panel from the HUD and starts the item selected by default. It
            // also confirms buying missing resources when asked to. Each Click is asserted to
            // report success.
            Assert.True(host.Click("MergeKingdomMain/top_bar/craftingHUDButton"));
            host.Wait(0.2f);
            Assert.True(host.Click(Panel + "startCraftingButton"));
            if (buyResources)
                Assert.True(host.Click("MergeKingdomMain/crafting_buy_resources/buyResources"));
        }

        [Fact]
        public void DroppedIngredientsFillTheKeepsRecipeAndAWrongOrCompleteOneIsRefused()
        {
            // Tapping the keep first opens its recipe context UI, which has the id
            // "recipeContent".
            var host = Start();
            host.Command("tap cell 2 13");
            Assert.Equal("recipeContent", Object.FindObjectsOfType<RecipeContextUI>().Single().id);

            host.Command("drag cell 12 13 cell 2 13");
            host.Command("drag cell 4 13 cell 2 13");
            host.Command("drag cell 6 13 cell 2 13");
            host.Command("drag cell 8 13 cell 2 13");
            host.Wait(0.5f);

            // The keep takes brick_1 until it counts 2 and takes no iron_ore_1. The ore at (12,13)
            // and the brick at (8,13) stay on the board while the brick from (4,13) is gone. The
            // recipe is still ACTIVE.
            Assert.Equal(2, Ingredient("brick_1"));
            Assert.Equal(0, Ingredient("iron_ore_1"));
            Assert.Contains("iron_ore_1@12,13", Board());
            Assert.Contains("brick_1@8,13", Board());
            Assert.DoesNotContain("brick_1@4,13", Board());
            Assert.Equal(RecipeState.ACTIVE, Keep().recipe.currentState);
        }

        [Fact]
        public void TheCollectButtonPullsTheFirstIngredientFromTheWorld()
        {
            var host = Start();
            host.Command("tap cell 2 13");
            host.Wait(0.2f);
            RecipeContextUI context = Object.FindObjectsOfType<RecipeContextUI>().Single();
            // The first button under the context's ingredient list is invoked directly. This takes
            // a brick from the board into the recipe, leaving the recipe at 1 and two bricks on
            // the board.
            context.ingredientListBinding.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            host.Wait(0.5f);

            Assert.Equal(1, Ingredient("brick_1"));
            Assert.Equal(2, Board().Count(e => e.StartsWith("brick_1@")));
        }

        [Fact]
        public void AFullRecipePaysItsGoldCoolsDownAndATapUpgradesTheKeep()
        {
            var host = Start();
            Data().SetShopHUDActiveState(true);
            Data().AddSoftCurrency(100);
            FillKeep(host);

            Assert.Equal(RecipeState.COOLDOWN, Keep().recipe.currentState);
            Assert.Equal(90, Data().GetSoftCurrency());
            host.Wait(5f);
            Assert.Equal(RecipeState.READY_TO_UPGRADE, Keep().recipe.currentState);

            host.Command("tap cell 2 13");
            host.Wait(0.2f);
            Assert.Contains("keep_2@2,13", Board());
            Assert.DoesNotContain("keep_1@2,13", Board());
            Assert.Equal(20, Data().GetPlayerData().experience);
        }

        [Fact]
        public void SpeedUpPaysGemsToEndTheCooldown()
        {
            var host = Start();
            Data().SetShopHUDActiveState(true);
            Data().AddSoftCurrency(100);
            FillKeep(host);
            host.Command("tap cell 2 13");
            host.Wait(0.2f);

            HCSpeedUpContextUI speedUp = Object.FindObjectsOfType<HCSpeedUpContextUI>().Single();
            Assert.Equal("speedUpBig", speedUp.id);
            // The speed-up price is read from its label. The gem balance must fall from 50 by
            // exactly that price, and the cooldown must end at once.
            int cost = int.Parse(speedUp.costText.text);
            speedUp.button.onClick.Invoke();
            host.Wait(0.2f);

            Assert.True(cost > 0);
            Assert.Equal(50 - cost, Data().GetHardCurrency());
            Assert.Equal(RecipeState.READY_TO_UPGRADE, Keep().recipe.currentState);
        }

        [Fact]
        public void ACraftStartedWithEverythingAtHandIsPlacedOnTheBoardWhenItsTimeEnds()
        {
            var host = Start();
            Data().AddSoftCurrency(100);
            Craft(host, false);

            PlayerCraftingObject crafting = Data().GetAllSavedCraftingData().Single();
            Assert.Equal("sword_1", crafting.id);
            Assert.Equal(90, Data().GetSoftCurrency());
            Assert.Equal(1, Board().Count(e => e.StartsWith("iron_ore_1@")));

            // Once remainingTime reaches 0, clicking slot 0 collects the craft. The saved list
            // empties and a second sword_1 appears on the board.
            host.Wait(5f);
            Assert.Equal(0d, crafting.remainingTime);
            Assert.True(host.Click(Slot + "0/slotButton"));
            Assert.Empty(Data().GetAllSavedCraftingData());
            Assert.Equal(2, Board().Count(e => e.StartsWith("sword_1@")));
        }

        [Fact]
        public void MissingResourcesAreBoughtForGemsAndTheCraftStarts()
        {
            var host = Start();
            Craft(host, false);
            Assert.Contains("crafting_buy_resources", ServiceLocator.Instance.GetService<DraneDex>().stateActivePanels);
            Assert.Empty(Data().GetAllSavedCraftingData());

            Assert.True(host.Click("MergeKingdomMain/crafting_buy_resources/buyResources"));
            Assert.Equal(48, Data().GetHardCurrency());
            Assert.Equal(10, Data().GetResourceOfTypeAmount(GameObjectType.COIN));
            Assert.Equal("sword_1", Data().GetAllSavedCraftingData().Single().id);
        }

        [Fact]
        public void CraftingIsRefusedWithTooFewGemsOrFourSlotsBusy()
        {
            var host = Start();
            // Leaving 1 gem makes the purchase fail. Nothing is saved, the gems are kept, and the
            // currency shop state is checked further down.
            Data().SpendGem(49);
            Craft(host, true);
            Assert.Empty(Data().GetAllSavedCraftingData());
            Assert.Equal(1, Data().GetHardCurrency());

            // Four saved crafts fill every slot. Starting another with 100 gold must then be
            // refused, keeping the count at 4 and the gold untouched.
            for (int i = 0; i < 4; i++)
                Data().SaveCraftingItem("sword_1", 60, i + 1);
            Data().AddSoftCurrency(100);
            Assert.Equal("currency_shop_popup", ServiceLocator.Instance.GetService<BrataRen.Framework.GUI.DraneDex>().currentState.state);
            Assert.True(host.Click("MergeKingdomMain/top_bar/craftingHUDButton"));
            Assert.True(host.Click(Panel + "startCraftingButton"));
            Assert.Equal(4, Data().GetAllSavedCraftingData().Count);
            Assert.Equal(100, Data().GetSoftCurrency());
        }

        [Fact]
        public void SpeedUpEndsACraftForGemsAndCancelRefundsGoldItemsAndResources()
        {
            // Slot 0 holds a craft started by buying resources. Confirming on manage_crafting_slot
            // ends it at once for some of the remaining gems, below 48.
            var host = Start();
            Craft(host, true);
            Assert.True(host.Click(Slot + "0/slotButton"));
            Assert.True(host.Click("MergeKingdomMain/manage_crafting_slot/cancelCraftingYes"));
            Assert.Equal(0d, Data().GetAllSavedCraftingData().Single().remainingTime);
            double gems = Data().GetHardCurrency();
            Assert.True(gems < 48);

            // Selecting item 1 and buying its resources starts shield_1 in the second slot and
            // uses up every iron_ore_1 on the board.
            Assert.True(host.Click(Panel + "craftingItemListContent/Content/ui.game.crafting_list_items.1/buyButton"));
            Assert.True(host.Click(Panel + "startCraftingButton"));
            Assert.True(host.Click("MergeKingdomMain/crafting_buy_resources/buyResources"));
            Assert.Equal("shield_1", Data().GetAllSavedCraftingData()[1].id);
            Assert.Empty(Board().Where(e => e.StartsWith("iron_ore_1@")));
            host.Wait(0.2f);
            Assert.True(host.Click(Slot + "1/cancelCraftingButton"));
            Assert.True(host.Click("MergeKingdomMain/cancel_crafting_slot/cancelCraftingYes"));

            // Cancelling slot 1 leaves only sword_1. It refunds to 10 gold and 2 WOOD_PILE and
            // puts one iron_ore_1 back on the board.
            Assert.Equal("sword_1", Data().GetAllSavedCraftingData().Single().id);
            Assert.Equal(10, Data().GetSoftCurrency());
            Assert.Equal(2, Data().GetResourceOfTypeAmount(GameObjectType.WOOD_PILE));
            Assert.Single(Board(), e => e.StartsWith("iron_ore_1@"));
        }
    }
}

/*
 * Plays hero gear, experience, promotion and the expedition building end to end. Each test starts
 * a game from a fresh save directory and drives it with drag and tap commands on board cells and
 * button clicks by scene path. It then checks board entities, UI data-context values, floating
 * text and the JSON written on quit. IdAt, At and Count come from GameRun through the static
 * import. Start clears static tutorial and gesture state by reflection so nothing carries over
 * between games.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using Entitas;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

using static MergeKingdom.Tests.GameRun;

namespace MergeKingdom.Tests
{
    public class HeroesTests
    {
        /// <summary>
        /// Scene paths of the instantiated hero context panel, the hero card and the expedition
        /// building context; button names are appended to them.
        /// </summary>
        private const string HeroContext = "InGameUIRoot/GearEquipExpanded(Clone)/";
        private const string HeroCard = "MergeKingdomMain/hero_card/";
        private const string ExpeditionContext = "InGameUIRoot/ExpeditionBuilding(Clone)/";

        private static DraneDex Gui()
        {
            return ServiceLocator.Instance.GetService<DraneDex>();
        }

        private static bool Shown(string panelId)
        {
            // A panel counts as shown if it is active either globally or in the current state.
            return Gui().globalActivePanels.Contains(panelId) || Gui().stateActivePanels.Contains(panelId);
        }

        private static bool FloatingText(string text)
        {
            // True when any text label under FloatingTextRoot reads exactly the given text; the
            // call throws if that root object is not found.
            return GameObject.Find("FloatingTextRoot").GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == text);
        }

        private static JToken Saved(JObject save, string id)
        {
            // Searches the first map's playerMapObjects; First throws when no object has the id,
            // which fails the test.
            return save["playerMapData"][0]["playerMapObjects"].First(o => (string)o["id"] == id);
        }

        private static Host.Host Start(string saveDir, bool tutorial = false)
        {
            // currentTutorial is reset to null and tapUpTime to -1 because both are private
            // statics that would keep values from an earlier game in the process.
            typeof(TutorialSystem).GetField("currentTutorial", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(GestureController).GetField("tapUpTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
            var host = GameRun.StartGame(saveDir, tutorial);
            host.Wait(0.5f);
            // With tutorial set, the first tutorial is played through before the host is handed to
            // the test.
            if (tutorial)
                TutorialTests.PlayFirstTutorial(host);
            return host;
        }

        [Fact]
        public void GearDroppedOnTheHeroIsEquippedAndGearAboveTheHeroLevelIsRefused()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Start(saveDir);

            // Cell (4,4) holds sword_2, which needs a higher hero level, so the drop is refused
            // with a floating message and both objects stay in place.
            host.Command("drag cell 4 4 cell 1 4");
            host.Wait(0.5f);
            Assert.True(FloatingText("Hero level too low"));
            Assert.Equal("sword_2", IdAt(4, 4));
            Assert.Equal("hero_hut_1", IdAt(1, 4));

            // Power is read before equipping so the gain can be checked; sword_1 adds 5.
            int power = UIDataContext.instance.GetValue<int>("game.ui.heroPower.HUD.value");
            host.Command("drag cell 2 4 cell 1 4");
            host.Wait(0.5f);
            // The equipped sword leaves the board and fills the first gear slot of the hut at
            // (1,4).
            Assert.Equal(0, Count("sword_1"));
            Assert.Equal("sword_1", At(1, 4).gearHolder.gearSlots[0].gearId);
            Assert.Equal(power + 5, UIDataContext.instance.GetValue<int>("game.ui.heroPower.HUD.value"));

            // Quit writes the save, and the equipped gear has to persist in the hut's gearSlots.
            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal("sword_1", (string)Saved(save, "hero_hut_1")["gearSlots"][0]["gearId"]);
        }

        [Fact]
        public void TheHeroContextUnequipsGearBackOntoTheBoardAndEquipsItFromThere()
        {
            var host = Start(GameRun.NewSaveDir());
            host.Command("drag cell 2 4 cell 1 4");
            host.Wait(0.5f);
            host.Command("tap cell 1 4");
            host.Wait(0.5f);

            // The first UnequipWeapon click puts sword_1 back on the board and leaves an empty
            // slot id; the second click on the same button equips it again from the board.
            Assert.True(host.Click(HeroContext + "UnequipWeapon"));
            host.Wait(0.5f);
            Assert.Equal(1, Count("sword_1"));
            Assert.Equal("", At(1, 4).gearHolder.gearSlots[0].gearId);

            Assert.True(host.Click(HeroContext + "UnequipWeapon"));
            host.Wait(0.5f);
            Assert.Equal(0, Count("sword_1"));
            Assert.Equal("sword_1", At(1, 4).gearHolder.gearSlots[0].gearId);
        }

        [Fact]
        public void AnExperienceItemRaisesTheHeroOnlyBelowTheKingdomCap()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Start(saveDir);

            // Before the kingdom level rises, the experience item is refused with the cap message
            // and stays at (5,4) with no experience added.
            host.Command("drag cell 5 4 cell 1 4");
            host.Wait(0.5f);
            Assert.True(FloatingText("Raise Kingdom level to\nincrease Hero max level"));
            Assert.Equal("hero_xp_0", IdAt(5, 4));
            Assert.Equal(0f, At(1, 4).heroLevel.experience);

            // Tapping (8,5) raises the kingdom to level 1, lifting the cap, so the same drag now
            // uses up hero_xp_0 and the save shows 100 experience.
            host.Command("tap cell 8 5");
            host.Wait(1f);
            Assert.Equal(1, GameRun.Player().kingdomLevel);
            host.Command("drag cell 5 4 cell 1 4");
            host.Wait(0.5f);
            Assert.Equal(0, Count("hero_xp_0"));

            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal(100f, (float)Saved(save, "hero_hut_1")["experience"]);
        }

        [Fact]
        public void HeroCardPromotesAStarWithStonesAndTheHeroWithAllItsGear()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Start(saveDir);
            host.Command("tap cell 1 4");
            host.Wait(0.5f);
            Assert.True(host.Click(HeroContext + "Info"));
            Assert.True(Shown("hero_card"));
            // Promote is clicked before any hero stone is owned, so the star level stays 0.
            Assert.True(host.Click(HeroCard + "promote"));
            Assert.Equal(0, At(1, 4).heroLevel.starLevel);
            Assert.True(host.Click(HeroCard + "close"));

            // Tapping (7,4) gives the pedestal at (9,5) one charge, and tapping (6,4) then adds
            // one hero_stone_0; the waits give each action time to complete.
            host.Command("tap cell 7 4");
            host.Wait(2.5f);
            Assert.Equal(1, At(9, 5).heroPedestal.currentCharges);
            host.Command("tap cell 6 4");
            host.Wait(1f);
            Assert.Equal(1, GameRun.Player().cummulativeHeroStones.Find(s => s.stoneId == "hero_stone_0").amount);

            host.Command("tap cell 1 4");
            host.Wait(0.5f);
            Assert.True(host.Click(HeroContext + "Info"));
            // With one stone, promote raises the star level to 1 and spends the stone.
            Assert.True(host.Click(HeroCard + "promote"));
            Assert.Equal(1, At(1, 4).heroLevel.starLevel);
            Assert.Equal(0, GameRun.Player().cummulativeHeroStones.Find(s => s.stoneId == "hero_stone_0").amount);

            // levelCap without the gear opens the gear explanation panel instead of promoting, so
            // the hut stays hero_hut_1.
            Assert.True(host.Click(HeroCard + "levelCap"));
            Assert.True(Shown("gear_explalation"));
            Assert.Equal("hero_hut_1", IdAt(1, 4));
            Assert.True(host.Click("MergeKingdomMain/gear_explalation/close"));
            Assert.True(host.Click(HeroCard + "close"));

            // Once the gear from (2,4) and (3,4) is equipped, levelCap promotes the hut to
            // hero_hut_2 and hero_2 takes the first team place.
            host.Command("drag cell 2 4 cell 1 4");
            host.Wait(0.5f);
            host.Command("drag cell 3 4 cell 1 4");
            host.Wait(0.5f);
            host.Command("tap cell 1 4");
            host.Wait(0.5f);
            Assert.True(host.Click(HeroContext + "Info"));
            Assert.True(host.Click(HeroCard + "levelCap"));
            host.Wait(0.5f);
            Assert.Equal("hero_hut_2", IdAt(1, 4));
            Assert.Equal(new[] { "hero_2", "lancer_0", "archer_0", "cleric_0" }, GameRun.Player().teamHeroes);

            // The save keeps promotion level 1, star level 1 and the pedestal's single charge.
            JObject save = GameRun.Quit(host, saveDir);
            JToken hut = Saved(save, "hero_hut_2");
            Assert.Equal(1, (int)hut["promotionLevel"]);
            Assert.Equal(1, (int)hut["starLevel"]);
            Assert.Equal(1, (int)Saved(save, "pedestal_0")["pedestalCharges"]);
        }

        [Fact]
        public void TheHeroContextPromotesAHeroWithAllItsGearAndShowsThePowerItGains()
        {
            var host = Start(GameRun.NewSaveDir());
            host.Command("drag cell 2 4 cell 1 4");
            host.Wait(0.5f);
            host.Command("drag cell 3 4 cell 1 4");
            host.Wait(0.5f);
            host.Command("tap cell 1 4");
            host.Wait(0.5f);
            // LogOf captures what is logged during the click; the promotion line has to report the
            // power gained, here +7.
            string log = GameRun.LogOf(() => host.Click(HeroContext + "Promotion"));
            Assert.Equal("hero_hut_2", IdAt(1, 4));
            Assert.Matches(@"Added stats \(promotion\): .*, power \+7", log);
        }

        [Fact]
        public void TappingGearShowsItsDetails()
        {
            var host = Start(GameRun.NewSaveDir());
            host.Command("tap cell 2 4");
            host.Wait(0.5f);

            // Tapping gear fills the grid gear data-context keys with its name, level and first
            // property description.
            Assert.Equal("Wooden Staff", UIDataContext.instance.GetValue<string>("game.grid.gear.name"));
            Assert.Equal(10, UIDataContext.instance.GetValue<int>("game.grid.gear.level"));
            Assert.Equal("+5 damage", UIDataContext.instance.GetValue<string>("game.grid.gear.properties.0.description"));
        }

        [Fact]
        public void ExpeditionBuildingUpgradesForGoldAndKeepsTheBestItemOfAType()
        {
            string saveDir = GameRun.NewSaveDir();
            // This game starts with the first tutorial already played.
            var host = Start(saveDir, true);

            host.Command("tap cell 13 5");
            host.Wait(0.5f);
            // The first upgrade attempt lacks gold, so the currency shop opens and the building
            // stays at level 1.
            Assert.True(host.Click(ExpeditionContext + "Upgrade"));
            Assert.Equal("currency_shop_popup", Gui().currentState.state);
            Assert.Equal("expedition_building_1", IdAt(13, 5));

            // Tapping (8,3) brings in gold, and the second upgrade succeeds, leaving 5 soft
            // currency and 90 experience.
            host.Command("tap cell 8 3");
            host.Wait(1.5f);
            host.Command("tap cell 13 5");
            host.Wait(0.5f);
            Assert.True(host.Click(ExpeditionContext + "Upgrade"));
            host.Wait(0.5f);
            Assert.Equal("expedition_building_2", IdAt(13, 5));
            Assert.Equal(5, GameRun.Player().playerSoftCurrency);
            Assert.Equal(90, GameRun.Player().experience);

            // Dropping banner_1 registers it as an expedition item. Dropping banner_2 then
            // replaces it with a floating notice, and banner_1 is gone from (12,5).
            host.Command("drag cell 10 5 cell 12 5");
            host.Wait(0.5f);
            Assert.Equal(new[] { "banner_1" }, GameRun.Player().expeditionItems);
            host.Command("drag cell 15 5 cell 14 5");
            host.Wait(0.5f);
            Assert.Equal(new[] { "banner_2" }, GameRun.Player().expeditionItems);
            Assert.True(FloatingText("Better Banner used"));
            Assert.NotEqual("banner_1", IdAt(12, 5));

            JObject save = GameRun.Quit(host, saveDir);
            // The saved expeditionItems list holds banner_2 alone.
            Assert.Equal(new[] { "banner_2" }, save["expeditionItems"].Values<string>());
        }

        [Fact]
        public void TheFirstHeroOpensItsPanelAndLevelUpsAskForTheNameBeforeTheStarterPackLevel()
        {
            var host = Start(GameRun.NewSaveDir());
            // A fresh game shows the discovery panel for the first hero, who leads the team as
            // hero_1.
            Assert.True(Shown("hero_discovery_panel"));
            Assert.Equal(new[] { "hero_1", "lancer_0", "archer_0", "cleric_0" }, GameRun.Player().teamHeroes);
            Assert.True(host.Click("MergeKingdomMain/hero_discovery_panel/close"));
            Assert.False(Shown("hero_discovery_panel"));

            // The first level up shows its popup and then the starter pack rather than the name
            // prompt. The pack is marked shown, and its remaining time lies between 86399 and
            // 86400.
            host.Command("tap cell 8 5");
            host.Wait(3f);
            Assert.True(Shown("levelup_popup"));
            Assert.True(host.Click("MergeKingdomMain/levelup_popup/close"));
            Assert.False(Shown("levelup_popup"));
            Assert.False(Shown("kingdom_name"));
            Assert.True(GameRun.Player().hasShownStarterPack);
            Assert.InRange(GameRun.Player().starterPackRemainingTime, 86399f, 86400f);
            Assert.True(host.Click("MergeKingdomMain/starter_pack_0/close_1"));

            host.Command("tap cell 8 3");
            host.Wait(1.5f);
            // Reaching level 2 through the expedition upgrade shows the name prompt once the
            // level-up popup closes, and the starter pack state does not come back.
            host.Command("tap cell 13 5");
            host.Wait(0.5f);
            Assert.True(host.Click(ExpeditionContext + "Upgrade"));
            host.Wait(3f);
            Assert.Equal(2, GameRun.Player().kingdomLevel);
            Assert.True(host.Click("MergeKingdomMain/levelup_popup/close"));
            Assert.True(Shown("kingdom_name"));
            Assert.NotEqual("starter_pack_0", Gui().currentState.state);
        }
    }
}

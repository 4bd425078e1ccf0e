/*
 * Runs a full game through GameRun's host and checks map quests, missions and hero quests. The
 * host is driven by text commands ("tap cell", "drag cell"), UI clicks by object path and timed
 * waits. Results are read from entities in the shared game pool, values bound in UIDataContext,
 * the player object and the JSON written on save. Each test starts its own game in a new save
 * directory. Waits sit between steps so timers and state machines can advance before the asserts
 * read them.
 */
using System;
using System.IO;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using Entitas;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MergeKingdom.Tests
{
    public class QuestTests
    {
        /// <summary>
        /// Object-path prefixes for host.Click; a list entry is addressed by its data path plus its
        /// index.
        /// </summary>
        private const string QuestPopup = "MergeKingdomMain/quest_popup/";
        private const string MissionItem = "MergeKingdomMain/top_bar/listComponentBindingRect/content/game.ui.missions.active_item.";
        private const string HeroQuestPanel = "MergeKingdomMain/hero_quest_panel_popup/";
        /// <summary>
        /// Entry 0 of the hero-quest list, the bard quest that the hero-quest tests deploy.
        /// </summary>
        private const string BardQuest = HeroQuestPanel + "questList/content/game.ui.hero_quest.quests_list.0/";

        /// <summary>
        /// Returns the first game-object entity with this id, or null when none exists; the chest
        /// check near the end relies on that null.
        /// </summary>
        private static Entity Entity(string id)
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).FirstOrDefault(e => e.gameObject.id == id);
        }

        /// <summary>
        /// Counts only entities that have a grid component, so objects placed on the board and
        /// nothing else.
        /// </summary>
        private static int Count(string id)
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).Count(e => e.hasGrid && e.gameObject.id == id);
        }

        /// <summary>
        /// Returns null once a mission entity has been removed, which is how the mission-chain test
        /// sees a finished mission leave.
        /// </summary>
        private static Entity Mission(string id)
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.Mission).FirstOrDefault(e => e.mission.id == id);
        }

        /// <summary>
        /// Reads a bound UI value by its data path, typed by the caller.
        /// </summary>
        private static T Ui<T>(string path)
        {
            return UIDataContext.instance.GetValue<T>(path);
        }

        [Fact]
        public void AQuestIsOfferedStartedWithTheActorsAndCollectedForItsReward()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            Entity camp = Entity("quest_camp_0");
            // 3.5 seconds gives the camp time to offer its quest before the state is checked.
            host.Wait(3.5f);
            Assert.Equal(QuestState.Available, camp.quest.questState);
            Assert.Equal("camp_quest", camp.quest.currQuestId);

            // Tapping the camp opens the quest popup; at this point there is no actor for it, so
            // canPerform is false.
            host.Command("tap cell 9 7");
            Assert.Equal("quest", GameRun.State());
            Assert.False(Ui<bool>("game.ui.quest.canPerform"));
            host.Click(QuestPopup + "close");
            host.Wait(0.4f);

            // After tapping cell 12 7, bard_0 is looked up, and reopening the camp popup lists it
            // as the only actor.
            host.Command("tap cell 12 7");
            host.Wait(0.4f);
            Entity bard = Entity("bard_0");
            host.Command("tap cell 9 7");
            host.Wait(1.6f);
            Assert.True(Ui<bool>("game.ui.quest.canPerform"));
            Assert.Equal("game.ui.quest.actors_item.0", Ui<string>("game.ui.quest.actors"));
            Assert.Equal("/Heroes/bard_0", Ui<string>("game.ui.quest.actors_item.0.imagePath"));

            // Starting the quest closes the popup, marks the camp in progress, puts the bard in
            // its Questing state and hides its view.
            host.Click(QuestPopup + "start_quest");
            Assert.Equal("game", GameRun.State());
            Assert.Equal(QuestState.InProgress, camp.quest.questState);
            host.Wait(0.4f);
            Assert.Equal("Questing", bard.state.stateMachine.GetCurrStateName());
            Assert.False(bard.viewObject.activeSelf);
            // Single() also asserts that the first map saves exactly one quest object, holding the
            // quest id and the bard's unique id as actor.
            JToken saved = GameRun.Save(host, saveDir)["playerMapData"][0]["playerQuestObjects"].Single();
            Assert.Equal("camp_quest", (string)saved["questId"]);
            Assert.Equal(bard.gameObject.uniqueId, (long)saved["currActors"][0]);

            // Tapping a camp whose quest is in progress does not reopen the popup.
            host.Command("tap cell 9 7");
            Assert.Equal("game", GameRun.State());
            Assert.Equal(QuestState.InProgress, camp.quest.questState);

            host.Wait(3.5f);
            Assert.Equal(QuestState.Complete, camp.quest.questState);
            // Collecting the finished quest drops one coin_bag_0 on the board, starts the
            // cooldown, returns the bard to HeroIdle and empties the actor list.
            host.Command("tap cell 9 7");
            Assert.Equal(1, Count("coin_bag_0"));
            Assert.Equal(QuestState.Cooldown, camp.quest.questState);
            Assert.Equal("HeroIdle", bard.state.stateMachine.GetCurrStateName());
            Assert.True(bard.viewObject.activeSelf);
            Assert.Empty(camp.quest.currActors);

            // Capped at 80 frames so a cooldown that never ends fails the assert instead of
            // hanging the test; either Empty or Available is accepted as the state after it.
            for (int i = 0; i < 80 && camp.quest.questState == QuestState.Cooldown; i++)
                host.Frame();
            Assert.Contains(camp.quest.questState, new[] { QuestState.Empty, QuestState.Available });
        }

        [Fact]
        public void AQuestWithTooLittlePowerCannotStart()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Entity camp = Entity("quest_camp_0");
            host.Wait(3.5f);
            host.Command("tap cell 9 7");
            host.Wait(0.4f);
            // With no actor chosen the start button reports false, the popup stays open and the
            // quest stays Available.
            Assert.False(host.Click(QuestPopup + "start_quest"));
            Assert.Equal("quest", GameRun.State());
            Assert.Equal(QuestState.Available, camp.quest.questState);
        }

        [Fact]
        public void MergesCountTowardAMissionThatCompletesPaysAndMakesWayForTheNextInItsChain()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Wait(0.5f);
            // No mission entities exist until cell 8 5 is tapped.
            Assert.Equal(0, Pools.sharedInstance.game.GetEntities(GameMatcher.Mission).Length);

            host.Command("tap cell 8 5");
            host.Wait(1f);
            Assert.Equal(new[] { "create_saplings", "heal_land", "merge_saplings" },
                Pools.sharedInstance.game.GetEntities(GameMatcher.Mission).Select(e => e.mission.id).OrderBy(s => s));

            // Merging the sapling at 5 2 onto 2 2 completes merge_saplings without a claim;
            // experience reads 70, where the details test below reads 60 with nothing completed.
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(1f);
            Assert.Equal(MissionState.Completed, Mission("merge_saplings").mission.currentState);
            Assert.Equal(70, GameRun.Player().experience);
            Assert.Contains("merge_saplings", GameRun.Player().completedMissions);

            // Two seconds later the mission is cooling down, and the merge has also advanced
            // create_saplings to 1 and left two pine_tree_1 on the board.
            host.Wait(2f);
            Assert.Equal(MissionState.Cooldown, Mission("merge_saplings").mission.currentState);
            Assert.Equal(1, Mission("create_saplings").mission.currentGoalCount);
            Assert.Equal(2, Count("pine_tree_1"));

            // After the cooldown the mission entity is gone and the next in its chain,
            // create_pine_tree, is New; the save lists it in place of merge_saplings.
            host.Wait(5f);
            Assert.Null(Mission("merge_saplings"));
            Assert.Equal(MissionState.New, Mission("create_pine_tree").mission.currentState);
            JArray saved = (JArray)GameRun.Save(host, saveDir)["playerMapData"][0]["playerMissionObjects"];
            Assert.Equal(new[] { "create_pine_tree", "create_saplings", "heal_land" }, saved.Select(m => (string)m["id"]).OrderBy(s => s));
        }

        [Fact]
        public void TheMissionCheatCompletesTheNamedMission()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Command("tap cell 8 5");
            host.Wait(1f);
            // The first option sets the mission id and the second runs the cheat on it, so they
            // must come in this order; only the named mission completes.
            host.Command("option missionId create_saplings");
            host.Command("option CompleteMissionById");
            Assert.Equal(MissionState.Completed, Mission("create_saplings").mission.currentState);
            Assert.Equal(MissionState.New, Mission("merge_saplings").mission.currentState);
        }

        [Fact]
        public void TheMissionDetailsShowProgressAndRefuseToPayForAMissionNotComplete()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Command("tap cell 8 5");
            host.Wait(2f);
            // The id of the first active mission is read first so the details popup can be checked
            // against it.
            string id = Ui<string>("game.ui.missions.active_item.0.id");

            host.Click(MissionItem + "0/button");
            Assert.Equal("mission_details", GameRun.State());
            Assert.Equal(id, Ui<string>("game.ui.missions.details.id"));
            // The progress text is "current/goal", with the goal taken from the mission data: 0 of
            // goalCount here.
            Assert.Equal("0/" + ServiceLocator.Instance.GetService<DataProvider>().GetMissionData(id).goalCount, Ui<string>("game.ui.missions.details.progressText"));
            Assert.Equal(0f, Ui<float>("game.ui.missions.details.progress"));

            // LogOf captures what is logged during the click; the assert matches the message text
            // exactly, so the logged string has to stay word for word.
            string log = GameRun.LogOf(() => host.Click("MergeKingdomMain/mission_details_popup/claim"));
            Assert.Contains("Tryied to collect reward for a mission that is not active or complete: " + id, log);
            Assert.Equal("game", GameRun.State());
            Assert.Equal(MissionState.New, Mission(id).mission.currentState);
            // Refusing the claim leaves experience at 60 and the mission New.
            Assert.Equal(60, GameRun.Player().experience);
        }

        [Fact]
        public void AHeroQuestIsDeployedFinishedForGemsAndItsChestPlaced()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            // Tapping cell 12 7 and then cell 12 6 opens the hero quest panel.
            host.Command("tap cell 12 7");
            host.Wait(0.5f);
            host.Command("tap cell 12 6");
            host.Wait(0.5f);
            Assert.True(ServiceLocator.Instance.GetService<DraneDex>().GetPanelView("hero_quest_panel_popup").gameObject.activeSelf);
            Assert.Equal("locked", Ui<string>("game.ui.hero_quest.quests_list.1.quest_state"));
            // Deploy is refused until a hero is chosen from the hero list.
            Assert.False(host.Click(BardQuest + "deployButton"));

            host.Click(HeroQuestPanel + "heroListRect/content/game.ui.hero_quest.heroes_list.0/button");
            host.Click(BardQuest + "deployButton");
            PlayerHeroQuestObject quest = GameRun.Player().heroQuestObjects.Single(q => q.id == "bard_quest");
            Assert.Equal("in_progress", quest.questState);
            // The quest's power level is 1 with the first hero deployed, and its saved state
            // matches the live one.
            Assert.Equal(1, quest.powerLevel);
            JToken saved = GameRun.Save(host, saveDir)["heroQuestObjects"].Single(q => (string)q["id"] == "bard_quest");
            Assert.Equal("in_progress", (string)saved["questState"]);
            // The timer is already running, so it is below the 600 it is reset to after
            // collection.
            Assert.True(quest.remainingTime < 600);

            // The in-progress button finishes the quest at once; it is paid in hard currency,
            // leaving 41 against the 50 a new game has in the shop tests.
            host.Click(BardQuest + "inProgressButton");
            host.Wait(0.2f);
            Assert.Equal("completed", quest.questState);
            Assert.Equal(41, GameRun.Player().playerHardCurrency);

            // Collecting places hero_quest_chest holding two pine_tree_2, unlocks the quest again
            // and resets its timer to 600.
            host.Click(BardQuest + "completed");
            Entity chest = Entity("hero_quest_chest");
            Assert.Equal(new[] { "pine_tree_2", "pine_tree_2" }, chest.lootContainer.loot);
            Assert.Equal("unlocked", quest.questState);
            Assert.Equal(600, quest.remainingTime);
        }

        [Fact]
        public void AHeroQuestJustDeployedHasNoChestToCollect()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Command("tap cell 12 7");
            host.Wait(0.5f);
            host.Command("tap cell 12 6");
            host.Wait(0.5f);
            host.Click(HeroQuestPanel + "heroListRect/content/game.ui.hero_quest.heroes_list.0/button");
            host.Click(BardQuest + "deployButton");

            // A quest just deployed has no completed button to click, so no chest appears and the
            // state stays in_progress.
            Assert.False(host.Click(BardQuest + "completed"));
            Assert.Null(Entity("hero_quest_chest"));
            Assert.Equal("in_progress", GameRun.Player().heroQuestObjects.Single(q => q.id == "bard_quest").questState);
        }

        [Fact]
        public void TheGenericPopupClosesOnClose()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            DraneDex draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            // Opening with true puts the panel in globalActivePanels; its close button takes it
            // out and deactivates its object.
            draneDex.OpenPanelView("generic_popup", true);
            Assert.Contains("generic_popup", draneDex.globalActivePanels);

            host.Click("MergeKingdomMain/generic_popup/close");
            Assert.DoesNotContain("generic_popup", draneDex.globalActivePanels);
            Assert.False(draneDex.GetPanelView("generic_popup").gameObject.activeSelf);
        }
    }
}

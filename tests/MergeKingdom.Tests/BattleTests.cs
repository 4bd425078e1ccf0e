/*
 * Drives the game through a test host by clicking UI object paths, stepping frames and waiting
 * simulated seconds. It checks campaign and dungeon battles, their rewards, trophies and rank, the
 * daily dungeon chest, the team combat log and the lineup editor. Each test starts a game on a
 * fresh save folder, often with a chosen team, then reads state back through the DraneDex service,
 * the battle controller reached through MergeKingdomMain's fields, the player's data and
 * UIDataContext values, and sometimes the save written by GameRun.Save. The frame loops have fixed
 * caps, so a battle or condition that never ends stops the loop and the following asserts fail
 * instead of the test hanging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MergeKingdom.Tests
{
    public class BattleTests : IDisposable
    {
        private const string TeamPanel = "MergeKingdomMain/team_selection_panel/";
        /// <summary>
        /// Slot paths end in an index followed by a child name, as in TeamItem + "3/selectButton";
        /// AvailableItem and PlayerSkill are used the same way.
        /// </summary>
        private const string TeamItem = TeamPanel + "teamContent/content/game.ui.team_selection.team_item.";
        private const string AvailableItem = TeamPanel + "availableHeroContent/content/game.ui.team_selection.heroes_item.";
        private const string BattlePanel = "MergeKingdomMain/battle/";
        private const string RewardPanel = "MergeKingdomMain/battle_reward/";
        private const string DungeonPanel = "MergeKingdomMain/dungeon_campaign_panel/";
        private const string DungeonReward = "MergeKingdomMain/dungeon_campaign_reward_panel/";
        /// <summary>
        /// This is the grid cell the tests tap with host.Command to reach the dungeon. One tap
        /// takes a pending daily reward; OpenDungeon taps it twice to open the campaign panel.
        /// </summary>
        private const string Dungeon = "cell 9 14";
        private const string PlayerSkill = BattlePanel + "playerSkillSelection/content/game.ui.battle.heroSkill.player.item.";

        /// <summary>
        /// xUnit builds a new instance per test and calls Dispose after each one, so this undoes
        /// process-wide settings a test may have changed.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            // tapUpTime is a static on GestureController and so outlives a single test; it is put
            // back to -1 through reflection so a tap time left by one test can't affect the next
            // one's gestures.
            typeof(GestureController).GetField("tapUpTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
        }

        private static DraneDex Dex()
        {
            return ServiceLocator.Instance.GetService<DraneDex>();
        }

        /// <summary>
        /// The team is replaced after the game has started and loaded the save. Passing no ids
        /// leaves the team empty, which the no-hero test relies on.
        /// </summary>
        private static Host.Host StartWithTeam(string saveDir, params string[] team)
        {
            var host = GameRun.StartGame(saveDir);
            GameRun.Player().teamHeroes.Clear();
            GameRun.Player().teamHeroes.AddRange(team);
            return host;
        }

        /// <summary>
        /// The controller is looked up again on every call, through MergeKingdomMain's
        /// battleUIPanelController and then its battleController field, so it always reflects the
        /// current scene object.
        /// </summary>
        private static BattleController Battle()
        {
            object main = UnityEngine.GameObject.Find("MergeKingdomMain").GetComponent<MergeKingdomMain>();
            return GameRun.Field<BattleController>(GameRun.Field<object>(main, "battleUIPanelController"), "battleController");
        }

        /// <summary>
        /// Clicks the top bar's region_map and then the region_map button inside the team selection
        /// panel. The switch to the battle state must finish within the 1.5 simulated seconds
        /// waited before the check.
        /// </summary>
        private static void EnterCampaignBattle(Host.Host host)
        {
            Assert.True(host.Click("MergeKingdomMain/top_bar/region_map"));
            Assert.True(host.Click(TeamPanel + "region_map"));
            host.Wait(1.5f);
            Assert.Equal("battle", Dex().currentState.state);
        }

        /// <summary>
        /// Steps up to 400 frames and stops as soon as the state leaves BATTLE. If the fight is
        /// still running after that, the loop just ends and the caller's winner or state asserts
        /// report it.
        /// </summary>
        private static void FightToTheEnd(Host.Host host)
        {
            for (int i = 0; i < 400 && Battle().GetBattleState() == BattleController.BattleState.BATTLE; i++)
                host.Frame();
        }

        [Fact]
        public void TheTeamFightsTheCampaignOpponentWithASkillToAWinner()
        {
            var host = StartWithTeam(GameRun.NewSaveDir(), "lancer_0", "archer_0", "cleric_0");
            EnterCampaignBattle(host);
            Assert.Equal("battle_system", SystemsAdapter.currentId);
            Assert.Equal(3, Battle().GetNumSlotsOccupied(BattleSide.PLAYER));
            Assert.Equal(1, Battle().GetNumSlotsOccupied(BattleSide.ENEMY));

            string log = GameRun.LogOf(() =>
            {
                Assert.True(host.Click(BattlePanel + "battle"));
                Assert.Equal(BattleController.BattleState.BATTLE, Battle().GetBattleState());
                // The skill button is only clicked once a skill can be triggered and at least 5
                // mana has built up, at most 80 frames later. The mana drop asserted next shows
                // the click spent it.
                FrameUntil(host, () => Battle().CanTriggerSkill() && Battle().playerBattleMana >= 5);
                float mana = Battle().playerBattleMana;
                Assert.True(host.Click(PlayerSkill + "1/button"));
                Assert.True(Battle().playerBattleMana < mana);
                FightToTheEnd(host);
            });
            // The log is checked only after the fight, since it was gathered over the whole
            // click-to-end run: hits from the lancer and archer, both hero states seen, and a
            // kill.
            Assert.Equal(BattleController.BattleState.ROUND_END, Battle().GetBattleState());
            Assert.Equal(BattleSide.PLAYER, Battle().GetWinner());
            Assert.Contains("Starting skill with ID: strike lancer_0", log);
            Assert.Contains("Starting skill with ID: charge archer_0", log);
            Assert.Contains("Starting skill with ID: strike archer_0", log);
            Assert.Contains("HERO_STATE: IDLE", log);
            Assert.Contains("HERO_STATE: STUNNED", log);
            Assert.Contains("Target hero died", log);
        }

        /// <summary>
        /// Steps at most 80 frames and returns quietly when the condition is still false, leaving
        /// the failure to the assert that follows.
        /// </summary>
        private static void FrameUntil(Host.Host host, Func<bool> done)
        {
            for (int i = 0; i < 80 && !done(); i++)
                host.Frame();
        }

        [Fact]
        public void NoBattleStartsWithoutADeployedHeroAndNoSkillWithoutTheMana()
        {
            var host = StartWithTeam(GameRun.NewSaveDir());
            EnterCampaignBattle(host);
            // With an empty team no player slot is filled, so the battle button leaves the state
            // at NONE.
            Assert.Equal(0, Battle().GetNumSlotsOccupied(BattleSide.PLAYER));
            Assert.True(host.Click(BattlePanel + "battle"));
            Assert.Equal(BattleController.BattleState.NONE, Battle().GetBattleState());

            GameRun.Player().teamHeroes.Add("lancer_0");
            // The state goes back to game before entering again, so the second EnterCampaignBattle
            // starts from the same place as the first and redeploys the now one-hero team.
            Dex().ChangeState("game");
            EnterCampaignBattle(host);
            Assert.True(host.Click(BattlePanel + "battle"));
            Assert.Equal(BattleController.BattleState.BATTLE, Battle().GetBattleState());
            // Skill 0 is clicked right at the start of the fight, while mana is still below 5. The
            // log must not show a charge starting, and the mana stays under 5.
            string log = GameRun.LogOf(() => Assert.True(host.Click(PlayerSkill + "0/button")));
            Assert.DoesNotContain("Starting skill with ID: charge", log);
            Assert.True(Battle().playerBattleMana < 5);
        }

        [Fact]
        public void AWardShieldsTheTeamFromTheOpponentsHits()
        {
            var host = StartWithTeam(GameRun.NewSaveDir(), "lancer_0", "cleric_0");
            EnterCampaignBattle(host);
            Assert.True(host.Click(BattlePanel + "battle"));
            FrameUntil(host, () => Battle().CanTriggerSkill() && Battle().playerBattleMana >= 3);
            Assert.True(host.Click(PlayerSkill + "1/button"));
            // Waiting until a skill can be triggered again gives the clicked skill, at 3 mana or
            // more, time to apply its effect before the front hero is inspected.
            FrameUntil(host, () => Battle().CanTriggerSkill());

            HeroController front = Battle().GetAllAssignedHeros(BattleSide.PLAYER)[0];
            Assert.True(front.HasEffectorWithIdApplied("ward_shield"));
            float health = front.GetHealth();
            float shield = front.GetTotalShieldPower();
            host.Wait(1.5f);
            Assert.True(front.GetTotalShieldPower() < shield);
            // After 1.5 more seconds of the opponent's hits, shield power has gone down while
            // health is unchanged, so every hit in that span landed on the ward_shield.
            Assert.Equal(health, front.GetHealth());
        }

        [Fact]
        public void TheRewardPanelPaysTheCampaignRewardAndExperienceStepByStep()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = StartWithTeam(saveDir, "lancer_0", "archer_0", "cleric_0");
            double coins = GameRun.Player().playerSoftCurrency;
            float experience = GameRun.Player().experience;
            EnterCampaignBattle(host);
            Assert.True(host.Click(BattlePanel + "battle"));
            FightToTheEnd(host);
            Assert.Equal(BattleSide.PLAYER, Battle().GetWinner());
            // The 3.2 seconds cover the move from the won fight to the reward state, and campaign
            // progression has already reached 1 by then.
            host.Wait(3.2f);
            Assert.Equal("battle_reward", Dex().currentState.state);
            Assert.Equal(1, GameRun.Player().campaignProgression);

            // The first bl_close pays 10 coins and 10 experience and moves the panel to its xp
            // step. The next two clicks reach the rank state and switch the system back to camp.
            Assert.True(host.Click(RewardPanel + "bl_close"));
            Assert.Equal(coins + 10, GameRun.Player().playerSoftCurrency);
            Assert.Equal("xp", UIDataContext.instance.GetValue<string>("ui.popup.region.battle_reward.state"));
            Assert.Equal(experience + 10, GameRun.Player().experience);
            Assert.True(host.Click(RewardPanel + "bl_close"));
            Assert.True(host.Click(RewardPanel + "bl_close"));
            Assert.Equal("rank", Dex().currentState.state);
            Assert.Equal("camp", SystemsAdapter.currentId);
            // The save written afterwards must carry the same progression and coin total, for
            // example a starting balance of 0 saved as 10.
            JObject save = GameRun.Save(host, saveDir);
            Assert.Equal(1, (int)save["campaignProgression"]);
            Assert.Equal(coins + 10, (double)save["playerSoftCurrency"]);
        }

        [Fact]
        public void AWonFightFromTheRegionMapWinsTrophiesAndSendsTheCombatResult()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = StartWithTeam(saveDir, "lancer_0", "archer_0", "cleric_0");
            EnterCampaignBattle(host);
            Assert.True(host.Click(BattlePanel + "battle"));
            FightToTheEnd(host);
            string log = GameRun.LogOf(() => host.Wait(3.2f));

            // After one win from a new save, 29 trophies show up in the cache, in the "+29" popup
            // text, and in the saved cachedTrophies. The log must also show the sendCombatResult
            // game action.
            Assert.Equal(29, ServiceLocator.Instance.GetService<PersistenceManager>().GetNumPlayerTrophies());
            Assert.Equal("+29", UIDataContext.instance.GetValue<string>("ui.popup.attack.trophiesReward"));
            Assert.Contains("\"gameActionType\":\"sendCombatResult\"", log);
            Assert.Equal(29, (int)GameRun.Save(host, saveDir)["cachedTrophies"]);
        }

        [Fact]
        public void TheRewardScreenMovesThePlayerUpARankOnceTheTrophiesPassIt()
        {
            var host = StartWithTeam(GameRun.NewSaveDir(), "lancer_0", "archer_0", "cleric_0");
            EnterCampaignBattle(host);
            Assert.True(host.Click(BattlePanel + "battle"));
            FightToTheEnd(host);
            host.Wait(3.2f);
            // The trophy count is set to 15 while the reward screen is open, before any bl_close.
            // The rank change must then come from the third click, the one whose log is captured.
            ServiceLocator.Instance.GetService<PersistenceManager>().CacheTrophyCount(15);

            Assert.True(host.Click(RewardPanel + "bl_close"));
            Assert.True(host.Click(RewardPanel + "bl_close"));
            string log = GameRun.LogOf(() => host.Click(RewardPanel + "bl_close"));

            Assert.Contains("[REWARD SCREEN] change rank from rank_0 to rank_1", log);
            Assert.Equal("rank_1", GameRun.Player().rankId);
            Assert.Contains("rank_1", GameRun.Player().passedRanks);
            Assert.Equal("rank", Dex().currentState.state);
        }

        private static Entitas.Entity[] Spawned(string id)
        {
            // Only entities that have a grid component are counted, so an id matches just objects
            // placed on the land.
            return Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).Where(e => e.hasGrid && e.gameObject.id == id).ToArray();
        }

        private static List<Cell> FillTheLand()
        {
            // The grid controller's emptyList is copied and then cleared, so the land looks full.
            // The copy must be handed back to FreeTheLand, or those cells stay unavailable for the
            // rest of that game.
            List<Cell> empty = GameRun.Field<List<Cell>>(ServiceLocator.Instance.GetService<PersistenceManager>().gridController, "emptyList");
            List<Cell> free = new List<Cell>(empty);
            empty.Clear();
            return free;
        }

        private static void FreeTheLand(List<Cell> free)
        {
            // This adds the saved cells back to the same emptyList, after which spawning has room
            // again.
            GameRun.Field<List<Cell>>(ServiceLocator.Instance.GetService<PersistenceManager>().gridController, "emptyList").AddRange(free);
        }

        private static void OpenDungeon(Host.Host host)
        {
            // The first wait lets the started game settle before the tap. The callers expect the
            // dungeon_campaign state after the second tap.
            host.Wait(0.5f);
            host.Command("tap " + Dungeon);
            host.Wait(0.5f);
            host.Command("tap " + Dungeon);
        }

        [Fact]
        public void TheDungeonTeamBeatsTheLevelBossAndItsLootBoxIsCachedWithoutSpaceThenPlaced()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            OpenDungeon(host);
            Assert.Equal("dungeon_campaign", Dex().currentState.state);
            Assert.Equal(4, GameRun.Player().playerDungeonCampaignData.dungeonTeamHeroes.Count);

            Assert.True(host.Click(DungeonPanel + "start_campaign"));
            host.Wait(1.1f);
            Assert.Equal("dungeon_battle", Dex().currentState.state);
            // The dungeon level's fight is against exactly one enemy, ogre_0, while the player
            // side uses the 4 dungeon team heroes checked above.
            Assert.Equal("ogre_0", Battle().GetAllAssignedHeros(BattleSide.ENEMY).Single().HeroEntity.gameObject.id);
            Assert.True(host.Click("MergeKingdomMain/dungeon_battle/battle"));
            FightToTheEnd(host);
            Assert.Equal(BattleSide.PLAYER, Battle().GetWinner());
            host.Wait(3.2f);
            Assert.Equal("dungeon_campaign_reward", Dex().currentState.state);

            Assert.True(host.Click(DungeonReward + "move_next"));
            // The land is filled between the two move_next clicks. The second click, which hands
            // out the level's loot box, therefore finds no room.
            List<Cell> free = FillTheLand();
            Assert.True(host.Click(DungeonReward + "move_next"));
            Assert.Equal("dungeon_campaign", Dex().currentState.state);
            Assert.Empty(Spawned("dungeon_campaign_box"));
            // With no room, no box appears and the loot id is kept in cachedLevelRewards instead.
            // The next tap on the dungeon after the land is freed spawns the box with two coin_0
            // and empties the cache.
            Assert.Equal(new[] { "dungeon_level_loot_0" }, GameRun.Player().playerDungeonCampaignData.cachedLevelRewards);

            FreeTheLand(free);
            host.Wait(0.5f);
            host.Command("tap " + Dungeon);
            Assert.Equal(new[] { "coin_0", "coin_0" }, Spawned("dungeon_campaign_box").Single().lootContainer.loot);
            Assert.Empty(GameRun.Player().playerDungeonCampaignData.cachedLevelRewards);
        }

        [Fact]
        public void TheDungeonStartsNoBattleForALevelWithoutData()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            OpenDungeon(host);
            // Level 5 is set after the panel opens and before start_campaign. After 1.1 seconds
            // the state is still dungeon_campaign and no member to attack was set, so no battle
            // was built.
            GameRun.Player().playerDungeonCampaignData.dungeonCampaignLevel = 5;
            Assert.True(host.Click(DungeonPanel + "start_campaign"));
            host.Wait(1.1f);
            Assert.Equal("dungeon_campaign", Dex().currentState.state);
            Assert.Null(Battle().memberToAttack);
        }

        [Fact]
        public void TheDailyDungeonRewardSpawnsAChestOrWaitsForSpace()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Frame();
            // One frame after a new start, the refresh timer is below 0 and the collect flag is
            // set, so the daily reward is pending.
            Assert.True(GameRun.Player().playerDungeonCampaignData.dungeonCampaignRefreshRemaining < 0);
            Assert.True(GameRun.Player().playerDungeonCampaignData.dungeonCampaignCollectReward);
            List<Cell> free = FillTheLand();
            // With the land full, a single tap shows "No Space!" as floating text, spawns no
            // chest, and keeps the collect flag set, so the reward is still waiting.
            host.Command("tap " + Dungeon);
            Assert.Contains("No Space!", UnityEngine.GameObject.Find("FloatingTextRoot").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
            Assert.Empty(Spawned("dungeon_campaign_chest"));
            Assert.True(GameRun.Player().playerDungeonCampaignData.dungeonCampaignCollectReward);

            FreeTheLand(free);
            host.Wait(0.5f);
            host.Command("tap " + Dungeon);
            // Once cells are free, the same tap spawns one chest holding coin_0, clears the flag,
            // restarts the refresh timer above 0 and leaves the state at game.
            Assert.Equal(new[] { "coin_0" }, Spawned("dungeon_campaign_chest").Single().lootContainer.loot);
            Assert.False(GameRun.Player().playerDungeonCampaignData.dungeonCampaignCollectReward);
            Assert.True(GameRun.Player().playerDungeonCampaignData.dungeonCampaignRefreshRemaining > 0);
            Assert.Equal("game", Dex().currentState.state);
        }

        [Fact]
        public void TheTeamCombatLogShowsTheBackendsLogSwitchesToTheLeaderboardAndCloses()
        {
            string replies = Path.Combine(Path.GetTempPath(), "mk-replies-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(replies);
            // The canned reply holds one combat log entry. The panel has to show it under the list
            // key items_list.0, with Bob as its opponentName.
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getTeamCombatLog.json"),
                "{\"scriptData\":{\"result\":{\"data\":{\"combatLog\":[{\"playerName\":\"Ann\",\"opponentName\":\"Bob\",\"status\":\"won\",\"trophiesWon\":12}]}}}}");
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, replies);
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Dex().OpenPanelView("team_combat_log");
            host.Wait(0.2f);
            Assert.Equal("game.ui.combat_log.items_list.0", UIDataContext.instance.GetValue<string>("game.ui.combat_log.items"));
            Assert.Equal("Bob", UIDataContext.instance.GetValue<string>("game.ui.combat_log.items_list.0.opponentName"));

            Assert.True(host.Click("MergeKingdomMain/team_combat_log/leaderboard"));
            // Switching to the leaderboard replaces the combat log panel among the active panels
            // rather than stacking on it. The leaderboard's own team_combat_log button leads back
            // to it before b_close.
            Assert.Contains("leaderboard_popup", Dex().stateActivePanels);
            Assert.DoesNotContain("team_combat_log", Dex().stateActivePanels);
            Assert.True(host.Click("MergeKingdomMain/leaderboard_popup/team_combat_log"));
            Assert.True(host.Click("MergeKingdomMain/team_combat_log/b_close"));
            Assert.DoesNotContain("team_combat_log", Dex().stateActivePanels);
        }

        [Fact]
        public void TheLineupSwapsAndReplacesHeroesAndIsSavedOnClose()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = StartWithTeam(saveDir, "lancer_0", "archer_0");
            Dex().ChangeState("team_selection");
            host.Frame();

            // Selecting lineup slot 3 and then slot 4 swaps the two heroes, turning lancer_0,
            // archer_0 into archer_0, lancer_0.
            Assert.True(host.Click(TeamItem + "3/selectButton"));
            Assert.True(host.Click(TeamItem + "4/selectButton"));
            Assert.Equal(new[] { "archer_0", "lancer_0" }, GameRun.Player().teamHeroes);

            // Picking available hero 1 and then slot 4 puts cleric_0 in place of archer_0 and
            // keeps lancer_0.
            Assert.True(host.Click(AvailableItem + "1/selectButton"));
            Assert.True(host.Click(TeamItem + "4/selectButton"));
            Assert.Equal(new[] { "cleric_0", "lancer_0" }, GameRun.Player().teamHeroes);

            // Closing the panel returns to the game state, logs the save to the server, and writes
            // the new lineup to the local save file.
            string log = GameRun.LogOf(() => host.Click(TeamPanel + "close"));
            Assert.Equal("game", Dex().currentState.state);
            Assert.Contains("Saved team to the server", log);
            Assert.Equal(new[] { "cleric_0", "lancer_0" }, GameRun.Save(host, saveDir)["teamHeroes"].Select(t => (string)t));
        }

        [Fact]
        public void TappingAnEmptyLineupSlotSelectsNothing()
        {
            var host = StartWithTeam(GameRun.NewSaveDir(), "lancer_0");
            Dex().ChangeState("team_selection");
            host.Frame();

            // Slot 0 is clicked before and after choosing available hero 0. The team stays
            // lancer_0 alone, and available hero 0 stays selected, so tapping the empty slot
            // neither places the hero nor clears the choice.
            Assert.True(host.Click(TeamItem + "0/selectButton"));
            Assert.True(host.Click(AvailableItem + "0/selectButton"));
            Assert.True(host.Click(TeamItem + "0/selectButton"));
            Assert.Equal(new[] { "lancer_0" }, GameRun.Player().teamHeroes);
            Assert.True(UIDataContext.instance.GetValue<bool>("game.ui.team_selection.heroes_item.0.selected"));
        }
    }
}

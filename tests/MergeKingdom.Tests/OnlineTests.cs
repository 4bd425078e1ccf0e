/*
 * Drives the running game against canned backend replies and checks opponent search, ranks,
 * trophies, leaderboard, inbox, chat, tournament awards, the region map and version and connection
 * handling. Each test calls Online, which starts a connected game through TimedTests.Connected and
 * then copies the TestData/GameSparks reply files into the reply directory named by the
 * environment variable. Tests then rewrite single replies with Reply before the request that reads
 * them. They steer the game through clicks, commands and waits on the host, and read results from
 * the UI data context, the game state, the entity pool, captured logs or the saved player data.
 * Dispose resets the shared environment variable and network reachability so that the next test
 * starts clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using Entitas;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeKingdom.Tests
{
    public class OnlineTests : IDisposable
    {
        private const string Main = "MergeKingdomMain/";
        /// <summary>
        /// Reply directory of the running test, read back from the environment after Connected has
        /// created and set it.
        /// </summary>
        private string replies;

        /// <summary>
        /// Clearing the variable stops a later test from reading this test's replies, and
        /// reachability is restored because the connection-loss test sets it to NotReachable.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>
        /// The copy runs after the game has connected, so requests made after this point see the
        /// TestData files. The overwrite flag replaces files of the same name, such as the trophy
        /// reply that Connected wrote.
        /// </summary>
        private Host.Host Online(string saveDir)
        {
            var host = TimedTests.Connected(saveDir);
            replies = Environment.GetEnvironmentVariable(GSService.REPLIES_VARIABLE);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "TestData", "GameSparks")))
                File.Copy(file, Path.Combine(replies, Path.GetFileName(file)), true);
            return host;
        }

        /// <summary>
        /// Wraps the raw JSON in the same scriptData.result.data envelope that Connected uses. For
        /// example, numTrophy 15 becomes {"scriptData":{"result":{"data":{"numTrophy":15}}}}. The
        /// data is concatenated as is, so it must already be valid JSON.
        /// </summary>
        private void Reply(string name, string data)
        {
            File.WriteAllText(Path.Combine(replies, name + ".json"), "{\"scriptData\":{\"result\":{\"data\":" + data + "}}}");
        }

        /// <summary>
        /// Leaves the game on whatever panel the opponent search opens: find_opponent_panel when a
        /// token is available, or token_refill without one.
        /// </summary>
        private static void FindOpponent(Host.Host host)
        {
            host.Command("tap cell 9 8");
            host.Wait(2);
            host.Click(Main + "top_bar/region_map");
            Assert.Equal("team_selection", GameRun.State());
            host.Click(Main + "team_selection_panel/region_map");
        }

        [Fact]
        public void FindingAnOpponentSpendsATokenAndEntersTheBattle()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            FindOpponent(host);
            Assert.Equal("find_opponent_panel", GameRun.State());
            Assert.NotNull(GameObject.Find(Main + "find_opponent_panel/versusDialog"));
            // After 1.5 s the versus dialog has handed over to the battle, and the opponent name
            // comes from the canned reply.
            host.Wait(1.5f);
            Assert.Equal("battle", GameRun.State());
            Assert.Equal("Sir Bot", UIDataContext.instance.GetValue<string>("game.ui.find_opponent.opponent.name"));
            // The saved token count is read after the battle starts, which shows that the token
            // was spent and persisted.
            Assert.Equal(4, (int)GameRun.Save(host, saveDir)["currentTokens"]);
        }

        [Fact]
        public void FindingAnOpponentWithoutTokensOpensTheRefillAndCancelSpendsNothing()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            // With no tokens, the search must stop at the refill panel and leave the count at
            // zero.
            GameRun.Player().currentTokens = 0;
            FindOpponent(host);
            Assert.Equal("token_refill", GameRun.State());
            Assert.Equal(0, GameRun.Player().currentTokens);

            // Refills tokens and then walks the search again, but this time cancels it, which must
            // spend nothing: the save still holds exactly 5.
            GameRun.Player().currentTokens = 5;
            GameRun.Player().campaignProgression = 1;
            host.Click(Main + "top_bar/region_map");
            // Calls the button's click listeners directly instead of going through host.Click.
            GameObject.Find(Main + "team_selection_panel/region_map").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("find_opponent_panel", GameRun.State());
            host.Click(Main + "find_opponent_panel/cancelButton");
            host.Wait(1.5f);
            Assert.Equal("game", GameRun.State());
            Assert.Equal(5, (int)GameRun.Save(host, saveDir)["currentTokens"]);
        }

        /// <summary>
        /// Reads a bound string from the UI data context by its dotted path.
        /// </summary>
        private static string Ui(string path)
        {
            return UIDataContext.instance.GetValue<string>(path);
        }

        [Fact]
        public void RankPanelFocusesThePlayersRankAndMovesAlongTheRanksUpToTheEnds()
        {
            var host = Online(GameRun.NewSaveDir());
            host.Click(Main + "top_bar/rank");
            host.Wait(0.2f);
            Assert.Equal("rank", GameRun.State());
            Assert.Equal("Wood", Ui("game.ui.rank.title"));
            // A left step from the first rank must stay on it, which shows that the carousel stops
            // at the lower end.
            host.Click(Main + "rank/left");
            host.Wait(0.6f);
            Assert.Equal("Wood", Ui("game.ui.rank.title"));
            host.Click(Main + "rank/right");
            host.Wait(0.6f);
            host.Click(Main + "rank/right");
            host.Wait(0.6f);
            host.Click(Main + "rank/right");
            host.Wait(0.6f);
            Assert.Equal("Iron", Ui("game.ui.rank.title"));
            Assert.Equal("10 gems", Ui("game.ui.ranks_item.2.rewards_item.0.title"));
            // The rewards value is a comma-joined list of item paths, here holding a single entry.
            Assert.Equal("game.ui.ranks_item.2.rewards_item.0", Ui("game.ui.ranks_item.2.rewards"));
            host.Click(Main + "rank/close");
            Assert.Equal("game", GameRun.State());
        }

        /// <summary>
        /// Sets the trophy count the backend will report, makes the persistence manager fetch it,
        /// and then opens and closes the rank panel. The rank tests expect the rank change to
        /// appear after this step.
        /// </summary>
        private void ServerTrophies(Host.Host host, int trophies)
        {
            Reply("handleGameAction.getNumPlayerTrophies", "{\"numTrophy\":" + trophies + "}");
            ServiceLocator.Instance.GetService<PersistenceManager>().LoadServerTrophyData();
            host.Wait(0.2f);
            host.Click(Main + "top_bar/rank");
            host.Click(Main + "rank/close");
        }

        [Fact]
        public void NewTrophyCountMovesUpTheRankWithItsOneTimeRewardAndSavesIt()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            GameRun.Player().enableOnlineHUD = true;
            // Fifteen trophies lift the fresh player into rank_1, so the rank-entry popup opens
            // first and leads into the rank panel.
            ServerTrophies(host, 15);
            Assert.Equal("on_enter_rank", GameRun.State());
            host.Click(Main + "on_enter_rank/close");
            Assert.Equal("rank", GameRun.State());
            host.Click(Main + "rank/close");
            JObject save = GameRun.Save(host, saveDir);
            Assert.Equal("rank_1", (string)save["rankId"]);
            Assert.Equal(new[] { "rank_1" }, save["passedRanks"].ToObject<string[]>());
            Assert.Equal(15, (int)save["cachedTrophies"]);
            // The 55 gems are the fresh save's 50 seen in the chest tests plus rank_1's reward.
            // passedRanks records that the reward has been granted once.
            Assert.Equal(55, (int)save["playerHardCurrency"]);

            // Written without the Reply envelope so that the backend answers with an error. A
            // failed trophy fetch must leave the saved rank unchanged.
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getNumPlayerTrophies.json"), "{\"error\":{\"message\":\"timeout\"}}");
            ServiceLocator.Instance.GetService<PersistenceManager>().LoadServerTrophyData();
            host.Wait(0.2f);
            Assert.Equal("rank_1", (string)GameRun.Save(host, saveDir)["rankId"]);
        }

        [Fact]
        public void TrophyLossMovesDownTheRankExceptFromARankThatCannotDrop()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            GameRun.Player().enableOnlineHUD = true;
            // Starts one rank higher with a larger cached count, so a lower server count is a
            // loss.
            GameRun.Player().rankId = "rank_2";
            GameRun.Player().cachedTrophies = 25;
            ServerTrophies(host, 15);
            host.Click(Main + "on_enter_rank/close");
            Assert.Equal("rank", GameRun.State());
            Assert.Equal("rank_1", GameRun.Player().rankId);
            host.Click(Main + "rank/close");

            // A further drop to 5 trophies still shows the rank-entry popup, but closing it
            // returns straight to the game and rank_1 is kept. By the test name, rank_1 is a rank
            // that cannot drop.
            ServerTrophies(host, 5);
            Assert.Equal("on_enter_rank", GameRun.State());
            host.Click(Main + "on_enter_rank/close");
            Assert.Equal("game", GameRun.State());
            Assert.Equal("rank_1", (string)GameRun.Save(host, saveDir)["rankId"]);
        }

        [Fact]
        public void LeaderboardShowsTheTournamentTimeLeftAndTheTeamsSortedByScore()
        {
            var host = Online(GameRun.NewSaveDir());
            host.Click(Main + "top_bar/inbox_button");
            host.Click(Main + "chat_popup/leaderboard");
            host.Wait(0.2f);
            // The remaining time is formatted with a trailing space after the hours.
            Assert.Equal("1h ", Ui("game.ui.inbox.remainingTime"));
            // The items value is the comma-joined list of row paths, and row 0 must be the
            // higher-scoring team from the canned reply.
            Assert.Equal("game.ui.leaderboard.items_list.0,game.ui.leaderboard.items_list.1", Ui("game.ui.leaderboard.items"));
            Assert.Equal("Bob", Ui("game.ui.leaderboard.items_list.0.displayName"));
            Assert.Equal("Objects/gem_chest", Ui("game.ui.leaderboard.items_list.0.imagePath"));
            Assert.Equal("Ann", Ui("game.ui.leaderboard.items_list.1.displayName"));
        }

        [Fact]
        public void InboxShowsTheBackendsMessagesAndWritesThemBackRead()
        {
            var host = Online(GameRun.NewSaveDir());
            host.Click(Main + "top_bar/inbox_button");
            // Opening the combat tab marks the messages read and writes them back, so the log is
            // captured around that click only.
            string log = GameRun.LogOf(() =>
            {
                host.Click(Main + "chat_popup/combat");
                host.Wait(0.2f);
            });
            Assert.Equal("Ann", Ui("game.ui.inbox.items_list.0.opponentName"));
            Assert.Contains(@"""setGameData"",""servogramUserID""", log);
            // dataValue is JSON serialized into a string, so its inner quotes appear escaped in
            // the log.
            Assert.Contains(@"""dataKey"":""inboxData"",""dataValue"":""[{\""playerName\"":\""You\"",\""opponentName\"":\""Ann\"",\""status\"":\""lost\"",\""isRead\"":true", log);
            host.Click(Main + "inbox_popup/close");
            // Closing the popup must remove it from the active panels of the current state.
            Assert.DoesNotContain("inbox_popup", ServiceLocator.Instance.GetService<DraneDex>().stateActivePanels);
        }

        /// <summary>
        /// Types into the chat field through a host command, presses send, and returns only the log
        /// written during that exchange, so callers can check whether a request was made.
        /// </summary>
        private static string Send(Host.Host host, string message)
        {
            return GameRun.LogOf(() =>
            {
                host.Command("type " + Main + "chat_popup/inputField " + message);
                host.Click(Main + "chat_popup/send");
                host.Wait(0.1f);
            });
        }

        [Fact]
        public void ChatShowsTheHistoryByTimeAndSendsATypedMessage()
        {
            var host = Online(GameRun.NewSaveDir());
            host.Click(Main + "top_bar/inbox_button");
            host.Wait(0.2f);
            // Rows are ordered by message time, so the older entry comes first.
            Assert.Equal("Bob", Ui("game.ui.chat.items_list.0.who"));
            Assert.Equal("later", Ui("game.ui.chat.items_list.1.message"));
            string log = Send(host, "Hello kingdom");
            Assert.Contains("\"gameActionType\":\"sendGlobalMessage\",\"gameActionData\":{\"message\":\"Hello kingdom\"}", log);
            Assert.Contains("Send chat message success", log);
            // A successful send clears the input field.
            Assert.Equal("", GameObject.Find(Main + "chat_popup/inputField").GetComponent<InputField>().text);
        }

        [Fact]
        public void ChatSendsNothingEmptyOrWithInvalidCharactersAndCutsLongMessages()
        {
            var host = Online(GameRun.NewSaveDir());
            host.Click(Main + "top_bar/inbox_button");
            Assert.DoesNotContain("sendGlobalMessage", Send(host, ""));
            // The tilde counts as invalid. Nothing is sent, and the field text is replaced with an
            // error text.
            Assert.DoesNotContain("sendGlobalMessage", Send(host, "Hi~"));
            Assert.Equal("Invalid characters", GameObject.Find(Main + "chat_popup/inputField").GetComponent<InputField>().text);
            // A 160-character message is cut to 150. The closing quote and brace in the expected
            // text show that no more than 150 characters are sent.
            Assert.Contains("{\"message\":\"" + new string('a', 150) + "\"}", Send(host, new string('a', 160)));
        }

        /// <summary>
        /// Counts only entities placed on the grid, so the same id held off the grid is not
        /// counted.
        /// </summary>
        private static int Count(string id)
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).Count(e => e.hasGrid && e.gameObject.id == id);
        }

        [Fact]
        public void TournamentAwardIsShownAndCollectedAtTheKeep()
        {
            var host = Online(GameRun.NewSaveDir());
            int chests = Count("gem_chest");
            // Entering the state directly makes the game fetch the current awards from the canned
            // replies.
            ServiceLocator.Instance.GetService<DraneDex>().ChangeState("tournament_end");
            host.Wait(0.2f);
            Assert.Equal("You finished 1st", Ui("game.ui.tournament.message"));
            Assert.Equal("game.ui.tournament.items_list.0", Ui("game.ui.tournament.items"));
            Assert.Equal("Timed Chest", Ui("game.ui.tournament.items_list.0.description"));
            string log = GameRun.LogOf(() => host.Click(Main + "tournament_end/goto_camp"));
            // Leaving for the camp reports the award as collected, and the chest lands on the grid
            // one second later.
            Assert.Contains(@"""gameActionType"":""collectPlayerAward"",""gameActionData"":{""awardId"":""award_1""}", log);
            Assert.Equal("game", GameRun.State());
            host.Wait(1);
            Assert.Equal(chests + 1, Count("gem_chest"));
        }

        [Fact]
        public void TournamentEndWithoutAwardsClosesBackToTheGame()
        {
            var host = Online(GameRun.NewSaveDir());
            // With an empty award list, the end screen must close back to the game by itself.
            Reply("handleGameAction.getCurrentPlayerAwards", "{\"awards\":[]}");
            ServiceLocator.Instance.GetService<DraneDex>().ChangeState("tournament_end");
            host.Wait(0.2f);
            Assert.Equal("game", GameRun.State());

            ServiceLocator.Instance.GetService<DraneDex>().ChangeState("tournament_end");
            // Clicking goto_camp without waiting for the awards to load must also end in the game
            // state.
            host.Click(Main + "tournament_end/goto_camp");
            Assert.Equal("game", GameRun.State());

            // An award with a score and a trophy count must still lead back to the game when
            // goto_camp is clicked.
            Reply("handleGameAction.getCurrentPlayerAwards", "{\"awards\":[{\"id\":\"award_9\",\"score\":11,\"numTrophy\":3}]}");
            ServiceLocator.Instance.GetService<DraneDex>().ChangeState("tournament_end");
            host.Wait(0.2f);
            host.Click(Main + "tournament_end/goto_camp");
            Assert.Equal("game", GameRun.State());
        }

        /// <summary>
        /// Builds one "slot:name:id@row,column" string per region member and sorts them. The
        /// leading slot digit puts slots 1 to 4 in order, so the assertion does not depend on the
        /// pool's enumeration order.
        /// </summary>
        private static string[] Members()
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.RegionMember)
                .Select(e => e.regionMember.slot + ":" + e.regionMember.name + ":" + e.gameObject.id + "@" + e.grid.cell.row + "," + e.grid.cell.column)
                .OrderBy(m => m).ToArray();
        }

        [Fact]
        public void RegionMapPlacesTheTeamOnItsSlotsWithTrophiesAndProtection()
        {
            var host = Online(GameRun.NewSaveDir());
            // The player's own backend id is written into the first map entry so that the map
            // recognises that entry as the local player.
            string playerId = ServiceLocator.Instance.GetService<IPersistencyService>().GetString("gamesparksPlayerID", null);
            JObject details = JObject.Parse(File.ReadAllText(Path.Combine(replies, "handleGameAction.getAllPlayerMapDetails.json")));
            details["scriptData"]["result"]["data"]["mapDetails"][0]["id"] = playerId;
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getAllPlayerMapDetails.json"), details.ToString());
            // Switches the systems straight to the region map instead of navigating to it through
            // the UI.
            SystemsAdapter.SetCurrent("region_map");
            host.Wait(1);
            Assert.Equal("region_map", GameRun.State());
            // The slots past the backend's entries are filled with placeholder members using the
            // loading_castle object.
            Assert.Equal(new[] { "1:You:keep_0@0,1", "2:Ann:keep_0@1,1", "3:Mystery Guest:loading_castle@2,1", "4:Mystery Guest:loading_castle@3,1" }, Members());
            TrophiesContextUI[] trophies = UnityEngine.Object.FindObjectsOfType<TrophiesContextUI>();
            // The player's card is the plain trophy view showing 15 trophies, while the other
            // member's card is the protection variant with a protection timer.
            Assert.Contains(trophies, ui => !(ui is ProtectionContextUI) && ui.memberName.text == "You" && ui.trophiesAmount.text == "15");
            Assert.Contains(trophies, ui => ui is ProtectionContextUI p && p.memberName.text == "Ann" && p.protectionTime.text.StartsWith("protection "));
            Assert.Equal("1st", Ui("game.ui.region.playerRank"));
        }

        [Fact]
        public void NewerServerVersionOpensTheUpdatePopupAndLosingTheBackendOpensTheConnectionError()
        {
            var host = Online(GameRun.NewSaveDir());
            DraneDex draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            Reply("handleGameAction.getReqClientVersion", "{\"version\":\"99.0.0\"}");
            ConnectionManager connection = ServiceLocator.Instance.GetService<ConnectionManager>();
            // Sets the private next-check time to now, so the version check runs within the next
            // frames instead of waiting for its interval.
            connection.GetType().GetField("nextVersionCheckWaitTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(connection, Time.time);
            host.Wait(0.2f);
            Assert.Contains("update_version", draneDex.globalActivePanels);
            host.Click(Main + "update_version/close");
            // Closing the update popup must open the store page of the app.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.brataren.london.mergekingdom", Application.openedURL);

            // Cutting reachability must drop the connection and open the error panel within half a
            // second.
            Application.internetReachability = NetworkReachability.NotReachable;
            host.Wait(0.5f);
            Assert.False(ConnectionManager.IsConnected());
            Assert.Contains("connection_error", draneDex.stateActivePanels);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MergeKingdom.Tests
{
    public class BattleTests
    {
        private const string TeamPanel = "MergeKingdomMain/team_selection_panel/";
        private const string TeamItem = TeamPanel + "teamContent/content/game.ui.team_selection.team_item.";
        private const string AvailableItem = TeamPanel + "availableHeroContent/content/game.ui.team_selection.heroes_item.";

        private static PlayerData Player()
        {
            return ServiceLocator.Instance.GetService<DataProvider>().GetData<PlayerData>("playerData");
        }

        private static DraneDex Dex()
        {
            return ServiceLocator.Instance.GetService<DraneDex>();
        }

        private static JObject Save(Host.Host host, string saveDir)
        {
            host.Command("pause");
            host.Wait(0.5f);
            host.Command("resume");
            return JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")));
        }

        private static string LogOf(Action run)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        private static Host.Host StartWithTeam(string saveDir, params string[] team)
        {
            var host = GameRun.StartGame(saveDir);
            Player().teamHeroes.AddRange(team);
            return host;
        }

        [Fact]
        public void TheLineupSwapsAndReplacesHeroesAndIsSavedOnClose()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = StartWithTeam(saveDir, "lancer_0", "archer_0");
            Dex().ChangeState("team_selection");
            host.Frame();

            Assert.True(host.Click(TeamItem + "3/selectButton"));
            Assert.True(host.Click(TeamItem + "4/selectButton"));
            Assert.Equal(new[] { "archer_0", "lancer_0" }, Player().teamHeroes);

            Assert.True(host.Click(AvailableItem + "0/selectButton"));
            Assert.True(host.Click(TeamItem + "4/selectButton"));
            Assert.Equal(new[] { "cleric_0", "lancer_0" }, Player().teamHeroes);

            string log = LogOf(() => host.Click(TeamPanel + "close"));
            Assert.Equal("game", Dex().currentState.state);
            Assert.Contains("Saved team to the server", log);
            Assert.Equal(new[] { "cleric_0", "lancer_0" }, Save(host, saveDir)["teamHeroes"].Select(t => (string)t));
        }

        [Fact]
        public void TappingAnEmptyLineupSlotSelectsNothing()
        {
            var host = StartWithTeam(GameRun.NewSaveDir(), "lancer_0");
            Dex().ChangeState("team_selection");
            host.Frame();

            Assert.True(host.Click(TeamItem + "0/selectButton"));
            Assert.True(host.Click(AvailableItem + "0/selectButton"));
            Assert.True(host.Click(TeamItem + "0/selectButton"));
            Assert.Equal(new[] { "lancer_0" }, Player().teamHeroes);
            Assert.True(UIDataContext.instance.GetValue<bool>("game.ui.team_selection.heroes_item.0.selected"));
        }
    }
}

using System;
using System.IO;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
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
        private string replies;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
        }

        private Host.Host Online(string saveDir)
        {
            var host = TimedTests.Connected(saveDir);
            replies = Environment.GetEnvironmentVariable(GSService.REPLIES_VARIABLE);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "TestData", "GameSparks")))
                File.Copy(file, Path.Combine(replies, Path.GetFileName(file)), true);
            return host;
        }

        private void Reply(string name, string data)
        {
            File.WriteAllText(Path.Combine(replies, name + ".json"), "{\"scriptData\":{\"result\":{\"data\":" + data + "}}}");
        }

        private static PlayerData Player()
        {
            return ServiceLocator.Instance.GetService<DataProvider>().GetData<PlayerData>("playerData");
        }

        private static string State()
        {
            return ServiceLocator.Instance.GetService<DraneDex>().currentState.state;
        }

        private static JObject Save(Host.Host host, string saveDir)
        {
            host.Command("pause");
            host.Wait(0.5f);
            host.Command("resume");
            return JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")));
        }

        private static void FindOpponent(Host.Host host)
        {
            host.Command("tap cell 9 8");
            host.Wait(2);
            host.Click(Main + "top_bar/region_map");
            Assert.Equal("team_selection", State());
            host.Click(Main + "team_selection_panel/region_map");
        }

        [Fact]
        public void FindingAnOpponentSpendsATokenAndEntersTheBattle()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            FindOpponent(host);
            Assert.Equal("find_opponent_panel", State());
            host.Wait(1.5f);
            Assert.Equal("battle", State());
            Assert.Equal("Sir Bot", UIDataContext.instance.GetValue<string>("game.ui.find_opponent.opponent.name"));
            Assert.Equal(4, (int)Save(host, saveDir)["currentTokens"]);
        }

        [Fact]
        public void FindingAnOpponentWithoutTokensOpensTheRefillAndCancelSpendsNothing()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Online(saveDir);
            Player().currentTokens = 0;
            FindOpponent(host);
            Assert.Equal("token_refill", State());
            Assert.Equal(0, Player().currentTokens);

            Player().currentTokens = 5;
            Player().campaignProgression = 1;
            host.Click(Main + "top_bar/region_map");
            GameObject.Find(Main + "team_selection_panel/region_map").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("find_opponent_panel", State());
            host.Click(Main + "find_opponent_panel/cancelButton");
            host.Wait(1.5f);
            Assert.Equal("game", State());
            Assert.Equal(5, (int)Save(host, saveDir)["currentTokens"]);
        }
    }
}

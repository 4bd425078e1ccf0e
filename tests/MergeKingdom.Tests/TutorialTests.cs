/*
 * Tests the tutorial system together with several menus: the first merge tutorial on a new save,
 * step progress and saving while a step holds, skipping and force-completing tutorials, the
 * settings, kingdom name, review and reset popups, and the debug panel's save copies and options.
 * Most tests start the game through GameRun with a fresh temp save folder and drive it with host
 * commands and clicks on objects under MergeKingdomMain. Tutorial progress is read from
 * TutorialSystem's private static fields through GameRun.Static. StartSession instead starts the
 * DraneDexMain scene, registers persistence and analytics services, and initialises TutorialSystem
 * from the default config with a handler that only records action ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeKingdom.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// Stores every action id in call order without running the action, so tests can assert
        /// exactly which actions a tutorial triggered.
        /// </summary>
        private class RecordingActionHandler : TutorialActionHandler
        {
            public readonly List<string> actions = new List<string>();

            public void Handle(string actionId, TutorialStep step)
            {
                actions.Add(actionId);
            }
        }

        /// <summary>
        /// Loads tutorial_config from Resources, turns the static enable flag on, then initialises
        /// the system with a new recorder, which is returned so the test can read its actions.
        /// </summary>
        private static RecordingActionHandler StartSession(string saveDir)
        {
            GameRun.Start("DraneDexMain", saveDir);
            ServiceLocator.Instance.AddService<IPersistencyService>(new PersistencyService());
            ServiceLocator.Instance.AddService<IAnalyticsService>(new AnalyticsService());
            var config = JsonConvert.DeserializeObject<TutorialConfig>(
                Resources.Load<TextAsset>("Data/default/Tutorial/tutorial_config").text);
            var handler = new RecordingActionHandler();
            TutorialSystem.enable = true;
            TutorialSystem.Initialize(config, handler);
            return handler;
        }

        /// <summary>
        /// Returns a unique temp path on each call. The folder is not created here.
        /// </summary>
        private static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "mk-test-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Reads TutorialSystem's private static currentStepIndex through reflection; 0 is the
        /// first step.
        /// </summary>
        private static int StepIndex()
        {
            return (int)GameRun.Static(typeof(TutorialSystem), "currentStepIndex");
        }

        private const string FirstTutorial = "first_merge_tutorial";

        private static string SavedPlayerData(string saveDir)
        {
            return File.ReadAllText(Path.Combine(saveDir, "playerData.json"));
        }

        /// <summary>
        /// Drags cell 5,2 onto 2,2, the merge the first step waits for. Half a second later the
        /// step index must be 1, and closing the generic popup then finishes the tutorial.
        /// </summary>
        internal static void PlayFirstTutorial(Host.Host host)
        {
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(0.5f);
            Assert.Equal(1, StepIndex());
            Assert.True(host.Click("MergeKingdomMain/generic_popup/close"));
        }

        [Fact]
        public void NewSaveStartsTheFirstTutorialAndItsMergeAndPanelCompleteIt()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir, true);
            Assert.True(TutorialSystem.IsTutorialActive());
            Assert.Equal(0, StepIndex());

            PlayFirstTutorial(host);
            host.Wait(0.5f);

            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Contains("\"" + FirstTutorial + "\":1", File.ReadAllText(Path.Combine(saveDir, "PlayerPrefs.json")));
            Assert.Equal(5d, ServiceLocator.Instance.GetService<DataProvider>().GetPlayerData().playerSoftCurrency);
            Assert.Contains("\"pine_tree_2\"", SavedPlayerData(saveDir));
        }

        [Fact]
        public void AfterTheFirstLevelUpAndTheStarterPackATapAndADragWorkOnTheBoard()
        {
            var host = GameRun.StartGame(NewSaveDir(), true);
            PlayFirstTutorial(host);
            // Half a second after tapping cell 8,5 and waiting 3 s, the level-up popup and then
            // the starter pack must be open to close. The drag from 10,2 to 3,0 must then move a
            // pine_tree_1 there, leaving two on the board.
            host.Command("tap cell 8 5");
            host.Wait(3f);
            Assert.True(host.Click(Main + "levelup_popup/close"));
            Assert.True(host.Click(Main + "starter_pack_0/close_1"));

            host.Command("tap cell 8 1");
            host.Wait(1f);
            host.Command("drag cell 10 2 cell 3 0");
            host.Wait(1f);

            Assert.Equal(2, GameRun.Count("pine_tree_1"));
            Assert.Equal("pine_tree_1", GameRun.IdAt(3, 0));
        }

        [Fact]
        public void AnotherEventLeavesTheStepAndNothingIsSavedWhileItHolds()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir, true);
            host.Wait(0.5f);
            string saved = SavedPlayerData(saveDir);

            host.Command("tap cell 2 2");
            host.Command("drag cell 10 2 cell 3 0");
            Assert.Equal(0, StepIndex());
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(0.5f);

            Assert.Equal(1, StepIndex());
            Assert.Equal(saved, SavedPlayerData(saveDir));
            var grid = ServiceLocator.Instance.GetService<PersistenceManager>().gridController;
            Assert.True(grid.GetCell(0, 0).IsLocked);
            // Scans all 256 cells of the 16×16 grid and keeps the unlocked ones. The merged
            // pine_tree_2 must sit in one of them.
            var unlocked = Enumerable.Range(0, 16).SelectMany(r => Enumerable.Range(0, 16).Select(c => grid.GetCell(r, c))).Where(c => !c.IsLocked);
            Assert.Contains(unlocked, c => c.GetOccupant() != null && c.GetOccupant().gameObject.id == "pine_tree_2");
            Assert.True(Open("generic_popup"));
        }

        [Fact]
        public void CompletedTutorialIsNotStartedAgainOnReload()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir, true);
            PlayFirstTutorial(host);
            host.Command("quit");

            GameRun.StartGame(saveDir, true);
            var current = (TutorialData)GameRun.Static(typeof(TutorialSystem), "currentTutorial");
            Assert.NotEqual(FirstTutorial, current == null ? null : current.id);
        }

        [Fact]
        public void LookAtATypeWithNoSuchEntityIsSkipped()
        {
            GameRun.StartGame(NewSaveDir(), true);
            TutorialSystem.SkipCurrentTutorial();

            TutorialSystem.Notify("hero_unlock_tutorial");

            Assert.True(TutorialSystem.IsTutorialActive());
            Assert.Equal(0, StepIndex());
            Assert.False(ServiceLocator.Instance.GetService<PersistenceManager>().gridController.GetCell(2, 2).IsLocked);
        }

        [Fact]
        public void SkippedOrForceCompletedTutorialIsOverAndDoesNotStartAgain()
        {
            var handler = StartSession(NewSaveDir());
            TutorialSystem.Notify("hero_unlock_tutorial");
            Assert.True(TutorialSystem.IsTutorialActive());

            TutorialSystem.SkipCurrentTutorial();
            Assert.False(TutorialSystem.IsTutorialActive());
            TutorialSystem.CompleteTutorial("online_tutorial");

            TutorialSystem.Notify("hero_unlock_tutorial");
            TutorialSystem.Notify("enterRegionMap");
            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Equal(new[] { "look_at_type.KNIGHT" }, handler.actions);
            Assert.True(ServiceLocator.Instance.GetService<IPersistencyService>().GetBool("hero_unlock_tutorial", false));
        }

        [Fact]
        public void DisabledSystemIgnoresEvents()
        {
            var handler = StartSession(NewSaveDir());
            // enable is static and outlives this test, so it is set back to true at the end for
            // later tests in the same process.
            TutorialSystem.enable = false;
            TutorialSystem.Notify("enterGame");
            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Empty(handler.actions);
            TutorialSystem.enable = true;
        }

        /// <summary>
        /// Every game panel path starts with this root object.
        /// </summary>
        private const string Main = "MergeKingdomMain/";

        /// <summary>
        /// GameObject.Find only finds active objects, so this reports whether the panel is
        /// currently shown.
        /// </summary>
        private static bool Open(string panel)
        {
            return GameObject.Find(Main + panel) != null;
        }

        [Fact]
        public void SettingsTogglesSoundAndMusicAndShowsTheFlags()
        {
            var host = GameRun.StartGame(NewSaveDir());
            Assert.True(host.Click(Main + "top_bar/settings"));
            Assert.True(Open("settings_popup"));

            Assert.True(host.Click(Main + "settings_popup/sfx_on"));
            Assert.True(host.Click(Main + "settings_popup/music_on"));
            var audio = ServiceLocator.Instance.GetService<AudioService>();
            Assert.True(audio.IsMuted() && audio.IsMusicMuted());
            Assert.True(UIDataContext.instance.GetValue<bool>("game.ui.settings.sfx"));
            Assert.True(host.Click(Main + "settings_popup/sfx_off"));
            Assert.False(audio.IsMuted());
            Assert.False(UIDataContext.instance.GetValue<bool>("game.ui.settings.sfx"));

            Assert.True(host.Click(Main + "settings_popup/privacy"));
            Assert.Equal(0, PlayerPrefs.GetInt("gdpr_consent", -1));
            Assert.True(host.Click(Main + "settings_popup/ok"));
            Assert.False(Open("settings_popup"));
        }

        /// <summary>
        /// Reads PersistenceManager's private playerServerData field through reflection.
        /// kingdomName stays null until a name is accepted.
        /// </summary>
        private static string KingdomName()
        {
            return GameRun.Field<PlayerServerData>(ServiceLocator.Instance.GetService<PersistenceManager>(), "playerServerData").kingdomName;
        }

        /// <summary>
        /// Starts a fresh game, opens the kingdom_name panel through DraneDex, and runs one frame
        /// before returning.
        /// </summary>
        private static Host.Host OpenKingdomName()
        {
            var host = GameRun.StartGame(NewSaveDir());
            ServiceLocator.Instance.GetService<DraneDex>().OpenPanelView("kingdom_name", true);
            host.Frame();
            return host;
        }

        [Fact]
        public void TypedKingdomNameIsSetAndSentToTheServer()
        {
            var host = OpenKingdomName();
            host.Command("type " + Main + "kingdom_name/inputField Camelot");

            // The click is wrapped in LogOf so the test can check the log for the player data
            // being saved.
            string log = GameRun.LogOf(() => host.Click(Main + "kingdom_name/setName"));

            Assert.Equal("Camelot", KingdomName());
            Assert.Contains("Saving playerData json", log);
            Assert.False(Open("kingdom_name"));
        }

        [Fact]
        public void KingdomNameShortOrWithAnInvalidCharacterIsRefusedAndALongOneCut()
        {
            var host = OpenKingdomName();
            host.Command("type " + Main + "kingdom_name/inputField Ab");
            host.Click(Main + "kingdom_name/setName");
            Assert.Null(KingdomName());
            Assert.True(Open("kingdom_name"));

            host.Command("type " + Main + "kingdom_name/inputField Bad~Name");
            host.Click(Main + "kingdom_name/setName");
            Assert.Null(KingdomName());
            Assert.Equal("Contains invalid character", GameObject.Find(Main + "kingdom_name/inputField").GetComponent<InputField>().text);

            host.Command("type " + Main + "kingdom_name/inputField Avalonshire");
            host.Click(Main + "kingdom_name/setName");
            Assert.Equal("Avalonshir", KingdomName());
        }

        [Fact]
        public void ReviewYesOpensTheStoreCancelAndResetCloseCloseThem()
        {
            var host = GameRun.StartGame(NewSaveDir());
            var draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            draneDex.OpenPanelView("ask_for_review", false);
            Assert.True(host.Click(Main + "ask_for_review/yes"));
            Assert.Contains("play.google.com/store", Application.openedURL);
            Assert.False(Open("ask_for_review"));

            draneDex.OpenPanelView("ask_for_review", false);
            Assert.True(host.Click(Main + "ask_for_review/cancel"));
            Assert.False(Open("ask_for_review"));

            draneDex.OpenPanelView("reset_game_popup", false);
            Assert.True(host.Click(Main + "reset_game_popup/close"));
            Assert.False(Open("reset_game_popup"));
        }

        /// <summary>
        /// Clicks createSave, waits 1.1 s, and expects exactly one playerData_*.json file that is
        /// not a backup. It then clicks createSave a second time and returns the first copy's name
        /// without its extension.
        /// </summary>
        private static string CreateSaves(Host.Host host, string saveDir)
        {
            Assert.True(host.Click(Main + "debug_panel/createSave"));
            host.Wait(1.1f);
            string copy = Assert.Single(Directory.GetFiles(saveDir, "playerData_*.json").Select(Path.GetFileNameWithoutExtension).Where(f => !f.Contains("backup")));
            Assert.True(host.Click(Main + "debug_panel/createSave"));
            return copy;
        }

        /// <summary>
        /// True when a pine_tree_1 in the first map sits in row 3. The int? cast makes an object
        /// without a row count as false, not throw.
        /// </summary>
        private static bool PineMovedIn(string save)
        {
            return JObject.Parse(save)["playerMapData"][0]["playerMapObjects"].Any(o => (string)o["id"] == "pine_tree_1" && (int?)o["row"] == 3);
        }

        /// <summary>
        /// Returns the debug panel list item whose bound context value equals the save name, or
        /// null if none is listed.
        /// </summary>
        private static ListItemComponentBinding ListedSave(string name)
        {
            return GameObject.Find(Main + "debug_panel/saves/content").GetComponentsInChildren<ListItemComponentBinding>()
                .FirstOrDefault(i => UIDataContext.instance.GetValue<string>(i.ContextPath) == name);
        }

        [Fact]
        public void CreateSaveWritesAListedCopyAndPlayerDataKeepsBeingWritten()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            string copy = CreateSaves(host, saveDir);
            Assert.NotNull(ListedSave(copy));

            host.Command("drag cell 10 2 cell 3 0");
            host.Command("quit");
            host.Wait(0.5f);

            Assert.Equal("playerData", PersistenceManager.TargetSaveFilename);
            Assert.True(PineMovedIn(SavedPlayerData(saveDir)));
            Assert.False(PineMovedIn(File.ReadAllText(Path.Combine(saveDir, copy + ".json"))));
        }

        [Fact]
        public void AListedSaveLoadsOnceWithItsGoldOnItsButton()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            GameRun.Player().playerSoftCurrency = 7;
            string copy = CreateSaves(host, saveDir);
            host.Command("drag cell 10 2 cell 3 0");
            GameRun.Player().playerSoftCurrency = 100;

            ListedSave(copy).GetComponentInChildren<Button>().onClick.Invoke();
            host.Wait(1.5f);

            Assert.Equal(copy, PersistenceManager.TargetSaveFilename);
            Assert.Equal("pine_tree_1", ServiceLocator.Instance.GetService<PersistenceManager>().gridController.GetCell(10, 2).GetOccupant().gameObject.id);
            Assert.Equal(7, GameRun.Player().playerSoftCurrency);
            Assert.Equal(4, GameRun.Count("pine_tree_1"));
        }

        [Fact]
        public void ForceLevelUpRaisesTheLevelInTheSave()
        {
            string saveDir = NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Command("option ForceLevelUp");
            host.Command("quit");
            host.Wait(0.5f);

            JObject save = JObject.Parse(SavedPlayerData(saveDir));
            Assert.Equal(1, (int)save["kingdomLevel"]);
            Assert.Equal(51, (int)save["experience"]);
        }

        [Fact]
        public void AnOptionPropertySetBeforeItsMethodIsUsed()
        {
            var host = GameRun.StartGame(NewSaveDir());
            var player = ServiceLocator.Instance.GetService<DataProvider>().GetPlayerData();
            double experience = player.experience;

            host.Command("option xpAmount 7");
            host.Command("option RewardSelectedXP");

            Assert.Equal(experience + 7, player.experience);
        }
    }
}

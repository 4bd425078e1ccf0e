using System;
using System.Collections.Generic;
using System.IO;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Tutorial;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class TutorialTests
    {
        private class RecordingActionHandler : TutorialActionHandler
        {
            public readonly List<string> actions = new List<string>();

            public void Handle(string actionId, TutorialStep step)
            {
                actions.Add(actionId);
            }
        }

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

        private static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "mk-test-" + Guid.NewGuid().ToString("N"));
        }

        private static int StepIndex()
        {
            return (int)GameRun.Static(typeof(TutorialSystem), "currentStepIndex");
        }

        [Fact]
        public void StepAdvancesOnItsEventAndNotOnAnother()
        {
            var handler = StartSession(NewSaveDir());

            TutorialSystem.Notify("mergeSucc");
            Assert.False(TutorialSystem.IsTutorialActive());

            TutorialSystem.Notify("enterGame");
            Assert.True(TutorialSystem.IsTutorialActive());
            Assert.Equal(new[] { "lockPersistance", "lockCamera", "activeFirstMerge3" }, handler.actions);

            TutorialSystem.Notify("tapUp");
            TutorialSystem.Notify("move_next");
            Assert.Equal(0, StepIndex());
            Assert.Equal(3, handler.actions.Count);

            TutorialSystem.Notify("mergeSucc");
            Assert.Equal(1, StepIndex());
            Assert.Equal(new[] { "lockGrid", "repositionCamera" }, handler.actions.GetRange(3, 2));
        }

        [Fact]
        public void LastStepCompletesTheTutorialAndItDoesNotStartAgainInALaterSession()
        {
            string saveDir = NewSaveDir();
            var handler = StartSession(saveDir);
            TutorialSystem.Notify("enterGame");
            TutorialSystem.Notify("mergeSucc");
            TutorialSystem.Notify("move_next");

            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Equal(new[] { "unlockGrid", "unlockCamera", "unlockPersistance" }, handler.actions.GetRange(5, 3));
            Assert.Contains("\"first_merge_tutorial\"", File.ReadAllText(Path.Combine(saveDir, "PlayerPrefs.json")));

            handler = StartSession(saveDir);
            TutorialSystem.Notify("enterGame");
            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Empty(handler.actions);
        }

        [Fact]
        public void SkippedOrForceCompletedTutorialIsOverAndDoesNotStartAgain()
        {
            var handler = StartSession(NewSaveDir());
            TutorialSystem.Notify("hero_unlock_tutorial");
            Assert.True(TutorialSystem.IsTutorialActive());

            TutorialSystem.SkipCurrentTutorial();
            Assert.False(TutorialSystem.IsTutorialActive());
            TutorialSystem.CompleteTutorial("level_up_2_tutorial");

            TutorialSystem.Notify("hero_unlock_tutorial");
            TutorialSystem.Notify("data_level_up_2");
            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Equal(new[] { "look_at_type.KNIGHT" }, handler.actions);
            Assert.True(ServiceLocator.Instance.GetService<IPersistencyService>().GetBool("hero_unlock_tutorial", false));
        }

        [Fact]
        public void DisabledSystemIgnoresEvents()
        {
            var handler = StartSession(NewSaveDir());
            TutorialSystem.enable = false;
            TutorialSystem.Notify("enterGame");
            Assert.False(TutorialSystem.IsTutorialActive());
            Assert.Empty(handler.actions);
            TutorialSystem.enable = true;
        }
    }
}

/*
 * Tests the DraneDex state machine of the DraneDexMain scene: a button moves start_game to
 * gameplay once, a timer moves to game_paused and removes main_screen, and unknown states and
 * panels are refused. Dex reads the DraneDex instance from a static field of DraneDexMain through
 * reflection.
 */
using BrataRen.Framework.GUI;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class DraneDexMainTests
    {
        private static DraneDex Dex()
        {
            return (DraneDex)GameRun.Static(typeof(DraneDexMain), "DraneDex");
        }

        [Fact]
        public void ButtonChangesToGameplayOnceAndTimerPausesTheGame()
        {
            var host = GameRun.Start("DraneDexMain");
            Assert.Equal("start_game", Dex().currentState.state);
            Assert.True(host.Click("DraneDexMain/main_screen/some_button"));
            Assert.Equal("gameplay", Dex().currentState.state);
            // A second click while in gameplay leaves the state unchanged.
            Assert.True(host.Click("DraneDexMain/main_screen/some_button"));
            Assert.Equal("gameplay", Dex().currentState.state);
            host.Wait(5f);
            Assert.Equal("game_paused", Dex().currentState.state);
            Assert.Null(GameObject.Find("DraneDexMain/main_screen"));
        }

        [Fact]
        public void WithoutClickTheStartStateGoesStraightToPaused()
        {
            var host = GameRun.Start("DraneDexMain");
            // The timer also runs without a click: the state is still start_game at 4.5 seconds
            // and paused at 5.5, so the switch happens between them.
            host.Wait(4.5f);
            Assert.Equal("start_game", Dex().currentState.state);
            Assert.NotNull(GameObject.Find("DraneDexMain/main_screen"));
            host.Wait(1f);
            Assert.Equal("game_paused", Dex().currentState.state);
            Assert.Null(GameObject.Find("DraneDexMain/main_screen"));
        }

        [Fact]
        public void UnknownStateIsRefusedAndUnknownPanelIsNull()
        {
            GameRun.Start("DraneDexMain");
            // An unknown state name leaves the current state in place.
            Dex().ChangeState("no_such_state");
            Assert.Equal("start_game", Dex().currentState.state);
            Assert.Null(Dex().GetPanelView("no_such_panel"));
            Assert.Equal(new[] { "main_screen" }, Dex().GetPanelsInState("gameplay"));
        }
    }
}

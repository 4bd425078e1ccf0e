/*
 * Builds a DraneDex GUI from the "dranedex_config" resource under this object and attaches a
 * controller to the main screen's button. It then shows the "start_game" state and switches to
 * "game_paused" five seconds later.
 */
using System.Collections;
using BrataRen.Framework.GUI;
using UnityEngine;

public class DraneDexMain : MonoBehaviour
{
    /// <summary>
    /// Static so the nested controller can reach it; each Start replaces the shared instance.
    /// </summary>
    private static DraneDex DraneDex;
    
	

	// Use this for initialization
    IEnumerator Start()
    {
        DraneDex = new DraneDex("dranedex_config");
        DraneDex.Awake();
        DraneDex.Instantiate(transform, false);
        // Must come after Instantiate, because the constructor looks up the "main_screen" panel,
        // which exists only once the config is loaded.
        new StartGameController();
        DraneDex.ChangeState("start_game");
        // WaitForSeconds uses scaled time, so a zero timeScale delays the switch.
        yield return new WaitForSeconds(5f);
        DraneDex.ChangeState("game_paused");
    }


    public class StartGameController : IDraneDexController
    {
        public StartGameController()
        {
            var mainScreen = DraneDex.GetPanelView("main_screen");
            mainScreen.AssignController(this);
            mainScreen.GetView<DraneDexButtonView>("some_button_id").button.onClick.AddListener(ChangeToGameplayState);
        }

        void ChangeToGameplayState()
        {
            Debug.Log("[StartGameController] ChangeToGameplayState");
            DraneDex.ChangeState("gameplay");
        }

        public override void OnRefresh()
        {
            Debug.Log("[StartGameController] OnRefresh");
        }

        public override void OnAppear()
        {
            Debug.Log("[StartGameController] OnAppear");
        }

        public override void OnDisappear()
        {
            Debug.Log("[StartGameController] OnDisappear");
        }
    }
    
}

/*
 * Drives the level-up popup and the castle power bar. Execute shows the bar only while the
 * player's experience is nonzero, and calls the UI context only when that changes. When the popup
 * appears it plays its intro and shows the display level. Closing it runs follow-up checks in
 * order: kingdom name, starter pack, review prompt and monthly pack. It then may add a mission and
 * sends two tutorial notifications.
 */
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Tutorial;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;
using UnityEngine.UI;


namespace BrataRen.MergeKingdom.Controllers
{
	public class CastlePowerHUDController : IDraneDexController , IExecuteSystem 
	{
		private DataProvider dataProvider;
		private DraneDexPanelView panel;
		
		private DraneDex draneDex;
		private int cachedExperience = -1;
		private bool showCastleBar;
		private PersistenceManager persistanceManager;
		private MissionController missionController;
		/// <summary>
		/// Public and not set in the constructor; it has to be assigned before CheckStarterPack can
		/// open the pack.
		/// </summary>
		public StarterPackPanelController starterPackPanelController;
		/// <summary>
		/// Held from construction; Execute reads experience from it every frame.
		/// </summary>
		private PlayerData playerData;

		public CastlePowerHUDController(PersistenceManager persistanceManager, MissionController missionController)
		{
			this.persistanceManager = persistanceManager;
			this.missionController = missionController;
			dataProvider = ServiceLocator.Instance.GetService<DataProvider> ();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			panel 	= draneDex.GetPanelView("levelup_popup");
			panel.AssignController(this);
			panel.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
			showCastleBar = false;
			playerData = dataProvider.GetData<PlayerData>("playerData");
		}

		public void Execute()
		{
			bool newState = playerData.experience != 0;
			if (showCastleBar != newState)
			{
				showCastleBar = newState;
				UIDataContext.SetCastlePowerState (showCastleBar);
			}
		}

		public override void OnRefresh()
		{
		}	
		
		public override void OnDisappear()
		{
			
		}

		public override void OnApplicationPause(bool pauseStatus)
		{
		}

		public override void OnAppear()
		{
			panel.GetComponent<Animator>().SetTrigger("start");
			UIDataContext.SetLevelUpPopup(dataProvider.GetPlayerLevelForUI().ToString());
		}

		private void Close()
		{
			draneDex.ClosePanelView("levelup_popup");
			CheckKingdomNamePopup ();
			CheckStarterPack ();
			CheckAskForReview();
			Check30DayPack();
			// Strictly greater: with an unlock level of 5, missions are added from level 6 on.
			if (dataProvider.GetPlayerLevel() > dataProvider.GetGameConfig().unlockMissionAtPlayerLevel)
			{
				missionController.TryAddMission();
			}

			TutorialSystem.Notify("panel_generic_level_up");
			// Uses the UI level, so at display level 5 this sends "panel_level_up_5".
			TutorialSystem.Notify("panel_level_up_" + dataProvider.GetPlayerLevelForUI());
		}

		public void CheckKingdomNamePopup ()
		{
			// Fires only at exactly the configured level and only while no kingdom name is stored.
			if (dataProvider.GetPlayerLevel() == dataProvider.GetGameConfig().displayKingdomNameAtLevel
				&& !persistanceManager.IsKingdomNameSet())
			{
				draneDex.OpenPanelView("kingdom_name", true);
			}
		}

		public void CheckStarterPack()
		{
			var gameconfig = dataProvider.GetGameConfig();
			var playerData = dataProvider.GetData<PlayerData>("playerData");
			if(gameconfig == null || playerData == null || playerData.hasShownStarterPack)
				return;
			// The timer is reset on every call until the pack has been shown, even below the
			// enable level.
			playerData.starterPackRemainingTime = gameconfig.starterPackTime;
			if (dataProvider.GetPlayerLevel() >= gameconfig.starterPackLevelEnable)
			{
				EconomyTracker.TrackOfferFunnel("pop_up", "com.brataren.mergekingdom.starterpack", playerData.starterPackRemainingTime);
					
				// Setting this flag makes the pack open at most once, on the first qualifying
				// level-up.
				playerData.hasShownStarterPack = true;
				starterPackPanelController.OpenStarterPack();
				EconomyTracker.TrackStoreFunnel("starterPackOpen", gameconfig.starterPackId, "levelUpPanel", gameconfig.starterPackTime);
			}
		}

		public void CheckAskForReview ()
		{
			if (dataProvider.GetAskForReview())
			{
				draneDex.OpenPanelView("ask_for_review",false);
			}
		}

		public void Check30DayPack()
		{
			// Always turns the monthly pack off; no condition is checked.
			UIDataContext.instance.SetValue("game.ui.30_day_pack.enabled", false, false);
		}
	}
}

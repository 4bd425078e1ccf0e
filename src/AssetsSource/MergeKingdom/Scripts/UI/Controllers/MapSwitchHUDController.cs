/*
 * Wires the HUD's navigation buttons: the top bar's rank button and the region-map buttons on the
 * top bar, rank panel and team selection panel. The rank button opens the rank panel focused on
 * the player's rank. The region-map buttons on the top bar and rank panel open team selection,
 * while the one on the team selection panel starts entering the region map. Entering the map runs
 * a chain of backend calls: save player data, save combat data, join the region map, then fetch
 * the player's map details. Any failure in the first three calls falls back to the camp.
 * isSwitching blocks repeat entries while the chain is running.
 */
using Entitas;
using GameSparks.Core;
using BrataRen.Framework;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class MapSwitchHUDController : IDraneDexController
	{
		private DraneDex draneDex;
		private DataProvider dataProvider;
		private CameraContainerController cameraContainerController;
		private PersistenceManager persistenceManager;
		private IPersistencyService dataStore;
		private bool isSwitching = false;
		private float previousZoomLevel = 0;

		public MapSwitchHUDController(CameraContainerController cameraContainerController, 
			PersistenceManager persistenceManager)
		{
			this.cameraContainerController = cameraContainerController;
			this.persistenceManager = persistenceManager;
			this.dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
			this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			DraneDexPanelView panelView = draneDex.GetPanelView("top_bar");
			panelView.AssignController(this);
			DraneDexButtonView button = draneDex.GetPanelView("top_bar")
				.GetView<DraneDexButtonView>("region_map");
			button.AddListener(OpenTeamSelection);

			DraneDexButtonView _button =
				draneDex.GetPanelView("rank").GetView<DraneDexButtonView>("region_map");
			_button.AddListener(OpenTeamSelection);

			DraneDexButtonView rankButton = draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("rank");
			rankButton.AddListener(OpenRank);

			DraneDexButtonView teamButton = 
				draneDex.GetPanelView("team_selection_panel").GetView<DraneDexButtonView>("region_map");
			teamButton.AddListener(GotoRegionMap);
		}

		/// <summary>
		/// Switches state first, then focuses the rank panel on the player's rank with no
		/// animation. This uses RankPanelController's static instance, so that controller must
		/// already have been constructed.
		/// </summary>
		private void OpenRank()
		{
			draneDex.ChangeState("rank");
			PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
			RankPanelController.FocusOnRank(playerData.rankId);
		}

		private void OpenTeamSelection()
		{
			draneDex.ChangeState("team_selection");
		}

		/// <summary>
		/// Checks run in order: a switch already in progress does nothing; no battle tokens opens
		/// the token refill state; no hero entity stops silently. Only then is isSwitching set and
		/// the find-opponent panel filled, at first with the player's own name "You".
		/// </summary>
		private void GotoRegionMap()
		{
			if (isSwitching)
			{
				return;
			}
			draneDex.ChangeState("game");
			if (dataProvider.GetNumBattleTokens() <= 0)
			{
				draneDex.ChangeState("token_refill");
				return;
			}
			if (!HasHeroes())
			{
				return;
			}

			isSwitching = true;

			UIDataContext.SetPlayerFindOpponentPanelData("You", persistenceManager.GetNumPlayerTrophies(),
				(int)dataProvider.GetSoftCurrency(), dataProvider.GetPlayerLevel(),
				dataProvider.GetObject(MergeKingdomUtils.GetKeepObject().gameObject.id).imagePath);

			// When the backend is unavailable, nothing after filling the panel runs.
			if (MergeKingdomServices.GetGameBackendService().IsAvailable)
			{
				string playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
				MultiplayerTracker.BattleFunnel(playerId, "null", "battle_clicked");
				draneDex.ChangeState("find_opponent_panel");
				
				persistenceManager.SaveServerPlayerData(() =>
				{
					persistenceManager.SavePlayerCombatData(() =>
					{
						RemoteMessageController.JoinRegionMap(playerId, (GSData QSData) =>
						{

							// Runs after the join succeeds. The reply replaces the placeholder
							// panel data with the returned name and trophy reward, and clears
							// isSwitching.
							RemoteMessageController.GetPlayerMapDetails(GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID(), (GSData data) =>
							{
								MemberMapDetails responseMemberMapDetails = JsonConvert.DeserializeObject<MemberMapDetails>(data.JSON);
								Entity keep = MergeKingdomUtils.GetKeepObject();
								UIDataContext.SetPlayerFindOpponentPanelData(responseMemberMapDetails.name, responseMemberMapDetails.trophiesReward, (int)dataProvider.GetSoftCurrency(),
							dataProvider.GetPlayerLevel(), dataProvider.GetObject(keep.gameObject.id).imagePath);
								isSwitching = false;
							}, (GameBackendServiceException exception) =>
							{
							});

							// This fires right after the details request is issued, without
							// waiting for its reply.
							TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
							TutorialSystem.Notify(tutorialEvents.openAttackPopup);
						}, () =>
						{
							GGLogger.GetLogWriter("Global").Warning("Failed to join region map");
							GotoCamp();
						});
					}, (GameBackendServiceException exception) =>
					{
						GotoCamp();
					});
				}, (GameBackendServiceException exception) =>
				{
					GGLogger.GetLogWriter("Global").Warning("Failed to save user data to server: " + exception.Message);
					GotoCamp();
				});
			}
		}

		/// <summary>
		/// Switches the systems back to "camp", returns to the game state and restores the camera
		/// zoom. A previousZoomLevel below Mathf.Epsilon, such as its initial 0, falls back to the
		/// configured defaultCameraZoom. It clears isSwitching so another attempt can start.
		/// </summary>
		void GotoCamp()
		{
			SystemsAdapter.SetCurrent("camp");
			draneDex.ChangeState("game");
			cameraContainerController.activeController.SetZoom(previousZoomLevel < Mathf.Epsilon ?
				dataProvider.GetGameConfig().defaultCameraZoom : previousZoomLevel);
			isSwitching = false;
		}

		/// <summary>
		/// Returns true at the first entity that has a game object with a non-empty id the data
		/// provider counts as a hero. Null entities, entities without the component and empty ids
		/// are skipped.
		/// </summary>
		private bool HasHeroes()
		{
			Entity[] keeps = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);
			foreach (Entity keep in keeps)
			{
				if (keep != null && keep.hasGameObject && !string.IsNullOrEmpty(keep.gameObject.id)
					&& dataProvider.IsHero(keep.gameObject.id))
				{
					return true;
				}
			}
			return false;
		}

		public override void OnRefresh()
		{

		}

		/// <summary>
		/// Clearing the flag on both appear and disappear keeps a left-over switch from blocking
		/// the next attempt.
		/// </summary>
		public override void OnAppear()
		{
			isSwitching = false;
		}

		public override void OnDisappear()
		{
			isSwitching = false;
		}
	}
}

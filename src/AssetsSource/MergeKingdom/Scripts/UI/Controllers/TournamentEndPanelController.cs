/*
 * Shows the player's tournament result and gives out its reward. On appear, it asks the backend
 * for the player's awards and keeps the reply in rewardDataRoot. The first award's score chooses a
 * reward tier, whose object image, placement message and loot preview are written to
 * UIDataContext. With no awards, the panel closes straight back to camp. The "goto_camp" button
 * then applies the same tier's reward action at the keep, reports the award as collected to the
 * backend and returns to the game. The collection reuses the stored reply instead of asking again.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using GameSparks.Api.Messages;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class TournamentEndPanelController : IDraneDexController
	{
		private DataProvider dataProvider;
		private DraneDex draneDex;
		private DraneDexPanelView panelView;
		private ActionController actionController;
		private IPersistencyService database;
		private IsoTransform isoTransform;

		private RewardDataRoot rewardDataRoot;

		public TournamentEndPanelController(ActionController actionController)
		{
			this.actionController = actionController;
			this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			this.database = ServiceLocator.Instance.GetService<IPersistencyService>();
			this.isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			panelView = draneDex.GetPanelView("tournament_end");
			panelView.AssignController(this);
			panelView.GetView<DraneDexButtonView>("goto_camp").AddListener(GotoCamp);
			GameSparks.Api.GSMessageHandler._AllMessages += HandleGameSparksMessage;
		}

		public override void OnRefresh()
		{
			OnDisappear();
			OnAppear();
		}

		private void HandleGameSparksMessage(GSMessage message)
		{

		}

		public override void OnAppear()
		{
			RemoteMessageController.GetCurrentPlayerAwards(
				(GameSparks.Core.GSData gsData) =>
				{
					// Stored so that CollectReward later applies the same award the panel
					// displayed.
					rewardDataRoot = JsonConvert.DeserializeObject<RewardDataRoot>(gsData.JSON);
					if (rewardDataRoot != null && rewardDataRoot.awards != null && rewardDataRoot.awards.Count > 0)
					{
						// Only the first award is used. Its score is treated as the leaderboard
						// position that chooses the reward tier.
						RewardData data = rewardDataRoot.awards[0];
						EventRewardTier rewardData = dataProvider.GetRewardDataLeaderboardPosition(data.score);
						if (rewardData != null)
						{
							ObjectDataVO objectDataVO = dataProvider.GetObject(rewardData.id);
							UIDataContext.instance.SetValue("game.ui.tournament.image", objectDataVO.imagePath);
							UIDataContext.instance.SetValue("game.ui.tournament.message",
								string.Format("You finished {0}{1}", data.score, MergeKingdomUtils.GetLeaderboardExtension(data.score)), false);
							LootPreviewDataVO lootPreviewVO = dataProvider.GetLootPreview(rewardData.id);
							int numItems = 0;
							// Empty icon entries are skipped and numItems packs the remaining ones
							// together. For example, icons ["a", "", "b"] give items 0 = "a" and 1
							// = "b" with numItems 2. Each description is taken from the same index
							// i as its icon.
							for (int i = 0; i < lootPreviewVO.previewIcon.Count; i++)
							{
								if (!string.IsNullOrEmpty(lootPreviewVO.previewIcon[i]))
								{
									string imagePath = "game.ui.tournament.items_list." + numItems + ".imagePath";
									string descriptionPath = "game.ui.tournament.items_list." + numItems + ".description";
									UIDataContext.instance.SetValue(imagePath, lootPreviewVO.previewIcon[i], false);
									UIDataContext.instance.SetValue(descriptionPath, lootPreviewVO.previewDescription[i], false);
									numItems++;
								}
							}
							string equalValue = UIDataContext.
								BuildCommaSeparatedList("game.ui.tournament.items_list", numItems);
							UIDataContext.instance.SetValue("game.ui.tournament.items", equalValue);
						}
						else
						{
							Debug.LogError("Could not find reward data for position: " + data.score);
						}
					}
					else
					{
						// With nothing to show, the panel closes itself and returns to the camp.
						SystemsAdapter.SetCurrent("camp");
						draneDex.ClosePanelView("tournament_end");
						draneDex.ChangeState("game");
					}
				},
				(GameBackendServiceException exception) =>
				{
					Debug.LogError(exception.Message);
				}
			);
		}

		public override void OnDisappear()
		{

		}

		/// <summary>
		/// The reward is collected after the systems switch to "camp" and before the panel closes
		/// and the state returns to "game".
		/// </summary>
		private void GotoCamp()
		{
			SystemsAdapter.SetCurrent("camp");
			CollectReward();
			draneDex.ClosePanelView("tournament_end");
			draneDex.ChangeState("game");
		}

		/// <summary>
		/// Picks the first placed entity (GameObject, Recipe and Grid, but neither Cloud nor
		/// CoinBag) whose type is KEEP. It returns null if there is none.
		/// </summary>
		private Entity GetKeepObject()
		{
			List<Entity> keeps = Pools.sharedInstance.game.GetGroup(
							Matcher.AllOf(GameMatcher.GameObject,
							GameMatcher.Recipe,
							GameMatcher.Grid)
							.NoneOf(GameMatcher.Cloud, GameMatcher.CoinBag)).GetEntities().ToList();
			return keeps.Find((o) => o.gameObject.type == GameObjectType.KEEP);
		}

		/// <summary>
		/// Repeats OnAppear's checks on the stored reply, so it does nothing when no award was
		/// loaded or no tier matches the score.
		/// </summary>
		private void CollectReward()
		{
			if (rewardDataRoot == null || rewardDataRoot.awards == null || rewardDataRoot.awards.Count == 0)
			{
				return;
			}
			RewardData data = rewardDataRoot.awards[0];
			EventRewardTier rewardData = dataProvider.GetRewardDataLeaderboardPosition(data.score);
			if (rewardData == null)
			{
				return;
			}

			Entity keep = GetKeepObject();
			// The reward action is applied at the keep's grid cell, with the isometric centre of
			// that cell as the position.
			actionController.HandleAction(rewardData.rewardAction, keep.grid.cell, (Vector3)(isoTransform.CartToIsoCenter(keep.grid.cell.row, keep.grid.cell.column)), null, null);

			// The award is reported as collected by its id. Success needs no further handling
			// here, and a failure is only logged.
			RemoteMessageController.CollectPlayerAward(data.id, (GameSparks.Core.GSData gsData) =>
			{

			}, (GameBackendServiceException exception) =>
			{
				Debug.LogError(exception.Message);
			});
			string playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
			MultiplayerTracker.TournamentReward(playerId, data.score, rewardData.id, data.numTrophy);
		}
	}

	/// <summary>
	/// Shape of the awards JSON returned by the backend. Newtonsoft keeps the empty default list
	/// when the "awards" key is absent, but a JSON null sets it to null, which is why callers check
	/// both.
	/// </summary>
	public class RewardDataRoot
	{
		public List<RewardData> awards = new List<RewardData>();
	}

	public class RewardData
	{
		public string id;
		public int score;
		public int numTrophy;
	}
}

/*
 * Chooses the context UI shown over each healed hero quest building from the player's hero quest
 * states. It also opens the hero quest panel when such a building is tapped. Initialize must run
 * first, since it loads the services and player data that Execute and TapUp read.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class HeroQuestContextController : IInitializeSystem, IExecuteSystem, TapHandler
	{
		private WorldController worldController;
		private ContextUIController contextUiController;
		private DataProvider dataProvider;
		private DraneDex draneDex;
		private PlayerData playerData;

		public HeroQuestContextController(WorldController worldController, ContextUIController contextUiController)
		{
			this.worldController = worldController;
			this.contextUiController = contextUiController;
		}

		public void Initialize()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			playerData = dataProvider.GetData<PlayerData>("playerData");
		}

		public void Execute()
		{
			UpdateHeroQuestState();
		}

		private void UpdateHeroQuestState()
		{
			var questEntities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.View, GameMatcher.Grid, GameMatcher.HeroQuestBuilding, GameMatcher.EntityIsHealed));
			foreach (var quest in questEntities)
			{
				// The first quest that is completed or in progress sets the UI and returns from
				// the whole method, so completed wins only if it comes earlier in the list. With
				// no such quest, the building shows the idle UI.
				foreach (var heroQuestObject in playerData.heroQuestObjects)
				{
					switch (heroQuestObject.questState)
					{
						case "completed":
							contextUiController.AssignContextUI("heroQuestBuidlingComplete", quest.transform);
							return;
						case "in_progress":
							contextUiController.AssignContextUI("heroQuestBuidlingCooldown", quest.transform);
							return;
					}
				}
				
				contextUiController.AssignContextUI("heroQuestBuidlingIdle", quest.transform);
			}
		}

		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			if (tapped != null && tapped.hasGameObject && tapped.gameObject.type == GameObjectType.HERO_QUEST_BUILDING)
			{
				draneDex.OpenPanelView("hero_quest_panel_popup");
			}
			
			return false;
		}
	}
}

/*
 * Drives quests attached to grid entities through their states. Initialize restores saved quests
 * from PersistenceManager and starts the generation countdown. Execute counts down InProgress and
 * Cooldown quests each frame and refreshes their "questProgress" context UI. When the countdown
 * drops below zero, it offers a random quest to each Empty holder. A tap opens the quest popup for
 * an Available quest. A tap on a Complete quest sends its actors home, runs its tap action and
 * starts Cooldown, and the holder returns to Empty when Cooldown ends. Destroying a hut detaches
 * and destroys its quest actors.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class QuestController : IInitializeSystem, IExecuteSystem, TapHandler
	{
		private readonly GameConfig configData;
		private readonly DataProvider dataProvider;
		private float questGenDelay;
		private readonly ContextUIController contextUIController;
		private readonly ActionController actionController;
		private readonly IsoTransform isoTransform;
		private readonly WorldController worldController;
		private readonly ObjectFactory objectFactory;
		private readonly PersistenceManager persistenceManager;
		private readonly DraneDex draneDex;

		public QuestController(ContextUIController contextUIController, ActionController actionController, WorldController worldController, PersistenceManager persistenceManager)
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			configData = dataProvider.GetData<GameConfig>("game_config");
			this.contextUIController = contextUIController;
			this.actionController = actionController;
			this.worldController = worldController;
			this.persistenceManager = persistenceManager;
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
		}
		public void Initialize()
		{
			LoadAllQuestsFromPlayerData();
			SetQuestGenDelay();
		}

		/// <summary>
		/// Each saved record is matched to its grid entity by currUniqueId, and that entity's quest
		/// fields are overwritten.
		/// </summary>
		public void LoadAllQuestsFromPlayerData()
		{
			List<PlayerQuestObject> playerQuestObjects = persistenceManager.GetPlayerQuestObjects();
			foreach (PlayerQuestObject pqo in playerQuestObjects)
			{
				long questUiqueId = pqo.currUniqueId;
				Entity questContainer = worldController.GetGridEntityByUniqueIdFast(questUiqueId);

				SpawnSavedQuest(questContainer, pqo);
			}
		}

		void SpawnSavedQuest(Entity questContainer, PlayerQuestObject pqo)
		{
			questContainer.quest.currQuestId = pqo.questId;
			questContainer.quest.owner = questContainer;
			questContainer.quest.questState = pqo.questState;
			questContainer.quest.remainingTime = pqo.timeRemaining;
		
			// Copies the saved actor list, so edits to the quest's list do not alter pqo.
			questContainer.quest.currActors = new List<long>(pqo.currActors);
		
			UpdateQuestContextUI(questContainer.transform,0,0,questContainer.quest.questState.ToString());
		}


		private void SetQuestGenDelay()
		{
			// Restarts the generation countdown from configData.questGenTime.
			questGenDelay = configData.questGenTime.GetRange();
		}

		public void Execute()
		{
			// Matches entities that have both Quest and GameObject. Available, Complete and Empty
			// quests need no per-frame work here.
			Entity[] quests = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.Quest, GameMatcher.GameObject))
				.GetEntities();

			foreach (Entity quest in quests)
			{
				switch (quest.quest.questState)
				{
					case QuestState.InProgress:
						UpdateInProgressState(quest);
						break;
					case QuestState.Cooldown:
						UpdateCooldownState(quest);
						break;
				}
			}

			// Generation fires only after the delay is below zero, and then the delay restarts.
			// With delay 2 and deltaTime 0.5, it fires on the sixth frame.
			if (questGenDelay < 0)
			{
				TryGenerateNewQuest();
				SetQuestGenDelay();
			}
			else
			{
				questGenDelay -= TimeController.deltaTime;
			}
		}

		void UpdateInProgressState(Entity quest)
		{
			quest.quest.remainingTime -= TimeController.deltaTime;
			QuestDataVO dataVo = dataProvider.GetQuestData(quest.quest.currQuestId);
		
			// Fractional seconds are truncated, so 125.7 shows as 02:05.
			TimeSpan timeSpan = new TimeSpan(0, 0, (int) quest.quest.remainingTime);
			string remainingTime = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
		
			// The fill is remainingTime against the quest data's timeToComplete. Completion is
			// checked after the UI refresh.
			UpdateQuestContextUI(quest.transform, quest.quest.remainingTime, dataVo.timeToComplete, "InProgress",remainingTime);

			if (quest.quest.remainingTime <= 0)
			{
				OnCompleteQuest(quest);
			}
		}
	
		void UpdateCooldownState(Entity quest)
		{
			QuestDataVO dataVo = dataProvider.GetQuestData(quest.quest.currQuestId);

			quest.quest.coolDownTime -= TimeController.deltaTime;
			UpdateQuestContextUI(quest.transform, quest.quest.coolDownTime, dataVo.coolDownTime, "Cooldown");

			// Clearing the id and setting Empty makes the holder eligible for TryGenerateNewQuest
			// again.
			if (quest.quest.coolDownTime <= 0)
			{
				quest.quest.currQuestId = String.Empty;
				quest.quest.questState = QuestState.Empty;
				contextUIController.DisableContextUI(quest.transform);
			}
		}

		void OnCompleteQuest(Entity quest)
		{
			quest.quest.questState = QuestState.Complete;
			UpdateQuestContextUI(quest.transform,0,0,"Complete");
		}
	    
		/// <summary>
		/// The cooldown length comes from the quest data. Each actor is set to "HeroIdle" and moved
		/// to its hut, or stays put if the hut is not found. The actor list is then emptied.
		/// </summary>
		void OnTapCompleteQuest(Entity quest)
		{
			QuestDataVO dataVo = dataProvider.GetQuestData(quest.quest.currQuestId);
		
			quest.quest.questState = QuestState.Cooldown;
			quest.quest.coolDownTime = dataVo.coolDownTime;
			UpdateQuestContextUI(quest.transform, dataVo.coolDownTime, quest.quest.coolDownTime, "Cooldown");
		
			Vector2 cartPos = isoTransform.WorldToCart(quest.GetPosition());
			
			if (quest.quest.currActors.Count > 0)
			{
				foreach (long actorId in quest.quest.currActors)
				{
					Entity knightActor = worldController.GetEntityByUniqueId(actorId);
					knightActor.state.stateMachine.SetState("HeroIdle");
					Entity hutEntity =
						worldController.GetGridEntityByUniqueIdFast(knightActor.knight.hutUniqueId);
					if (hutEntity == null)
					{
						continue;
					}
					knightActor.SetPosition(hutEntity.GetPosition());
				}
			}
			quest.quest.currActors.Clear();
		
			// The action position snaps the quest's cartesian position to an iso cell center.
			actionController.HandleAction(dataVo.actionOnTapComplete, quest.grid.cell, isoTransform.CartToIsoCenter(cartPos),quest);
			GameTracker.TrackQuest("end",quest.gameObject.uniqueId,dataVo.level,dataVo.id, dataVo.minPowerReq);
			
			TutorialEvents events = dataProvider.GetData<TutorialEvents>("tutorial_events");
			TutorialSystem.Notify(events.completeQuest);
		}
		
		void TryGenerateNewQuest()
		{
			var quests = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(
				GameMatcher.Quest, GameMatcher.GameObject, GameMatcher.View   )).GetEntities();

			foreach (var quest in quests)
			{
				// Quests on cells whose IsDead() is true are skipped.
				if (quest.grid.cell.IsDead())
				{
					continue;
				}
				
				// Only holders with no quest id and an Empty state get a new quest. The state
				// becomes Available even when no quest matched, but the owner and UI are set only
				// when an id was found.
				if (String.IsNullOrEmpty(quest.quest.currQuestId) && quest.quest.questState == QuestState.Empty)
				{
					quest.quest.currQuestId = GetQuestForObjectID(quest.gameObject.id);
					quest.quest.questState = QuestState.Available;

					if (!String.IsNullOrEmpty(quest.quest.currQuestId))
					{
						quest.quest.owner = quest;
						
						UpdateQuestContextUI(quest.transform,0,0,"Available");
					}
				}
			}
		}

		/// <summary>
		/// Returns null when there is no quest data at all or none for this object id. Otherwise it
		/// picks uniformly, since Random.Range's int upper bound is exclusive.
		/// </summary>
		string GetQuestForObjectID(string objectId)
		{
			List<QuestDataVO> allQuests = dataProvider.GetAllQuestData();

			if (allQuests.Count == 0)
			{
				return null;
			}
			
			List<QuestDataVO> validQuests = dataProvider.GetAllQuestsForObjectID(objectId);
			if (validQuests == null || validQuests.Count == 0)
			{
				return null;
			}
			return validQuests[UnityEngine.Random.Range(0, validQuests.Count)].id;
		}

		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		/// <summary>
		/// Always returns false. Taps on non-quest entities, empty taps and quests with no id are
		/// ignored.
		/// </summary>
		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			if (tapped != null && tapped.hasQuest == false)
			{
				return false;
			}
            
			if (tapped == null || string.IsNullOrEmpty(tapped.quest.currQuestId))
			{
				return false;
			}

			if (tapped.quest.questState == QuestState.Complete)
			{
				OnTapCompleteQuest(tapped);
				return false;
			}

			if (tapped.quest.questState == QuestState.Available)
			{
				QuestDataVO dataVo = dataProvider.GetQuestData(tapped.quest.currQuestId);
				// The quest data and unique id are placed in UIDataContext before the state
				// changes to the popup.
				UIDataContext.SetCurrUIQuestObject(dataVo);
				UIDataContext.SetCurrQuestObjectId(tapped.gameObject.uniqueId);
				draneDex.ChangeState("quest");

				TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
				TutorialSystem.Notify(tutorialEvents.openQuestPopup);
			}

			return false;
		}

		public void UpdateQuestContextUI(Transform anchored, float currentValue, float maxValue, string iconState, string text = "")
		{
			// Assigns the "questProgress" context UI to the anchor. The text defaults to empty
			// when no label is passed.
			IconFillBarContextUI contextUI = contextUIController.AssignContextUI<IconFillBarContextUI>("questProgress", anchored);

			contextUI.EnableIcon(iconState);
			contextUI.SetFill(currentValue,maxValue);
			contextUI.SetTextForSelectedIcon(text);
		}

		public void OnDestroyHut(Entity entity)
		{
			if (!entity.hasHut)
			{
				return;
			}

			DestroyAllQuestActorsInHut(entity);
		}

		/// <summary>
		/// Scans every quest entity and returns the components whose currActors contain the actor's
		/// unique id.
		/// </summary>
		List<QuestComponent> FindQuestsForActor(Entity actor)
		{
			List<QuestComponent> quests = new List<QuestComponent>();

			Entity[] questEntities =  Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.Quest)).GetEntities();
			foreach (Entity quest in questEntities)
			{
				if(quest.quest.currActors.Exists(r => r == actor.gameObject.uniqueId))
				{
					quests.Add(quest.quest);
				}
			}

			return quests;
		}

		/// <summary>
		/// Walks the harvesters backward. Only those with a quest actor component are removed from
		/// all quests and from the hut, then destroyed.
		/// </summary>
		void DestroyAllQuestActorsInHut(Entity hut)
		{
			List<Entity> assignedHarvesters = hut.hut.GetAssignedHarvesters();
			int i = assignedHarvesters.Count;
			while( i-- > 0)
			{
				Entity entity = assignedHarvesters[i];
				if (entity.hasQuestActor)
				{
					List<QuestComponent> quests = FindQuestsForActor(entity);
					foreach (QuestComponent quest in quests)
					{
						quest.currActors.Remove(entity.gameObject.uniqueId);
					}
					hut.hut.Remove(entity);
					objectFactory.DestroyGameEntity(entity);
				}
			}
			
		}
	}
}

/*
 * Runs data-driven actions: each public HandleAction overload works out a target cell and a start
 * position, looks up the ActionData when given an id, and ends in one dispatcher that switches on
 * the action type to a private handler. Handlers change currencies, tokens, containers, hero
 * stones or experience, place new entities on the grid or into loot bubbles, play effects and
 * sounds, notify the tutorial system and mostly save player data. Most handlers then call
 * HandleAction again with the action's chainedAction, so actions form chains and the spawned
 * entities are gathered up that chain. Initialize must run before any action is handled, because
 * it fills the service fields the handlers read. Taps and drag ends enter the same pipeline
 * through TapUp and EndDrag.
 */
using Entitas;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using System.Collections;
using System.Collections.Generic;
using BrataRen.Framework.Logger;
using BrataRen.Framework.DataBinding.UnityComponents;
using System;

namespace BrataRen.MergeKingdom.Controllers
{
	/// <summary>
	/// Receives controllers through the constructor and services in Initialize. Of the tap and drag
	/// callbacks, only TapUp and EndDrag do any work; the rest return false at once.
	/// </summary>
	public class ActionController : IInitializeSystem, TapHandler, DragHandler
	{
		/// <summary>
		/// These six fields stay null until Initialize runs, and the handlers dereference them
		/// without checks.
		/// </summary>
		DataProvider dataProvider;
		ObjectFactory objectFactory;
		IsoTransform isoTransform;
		DraneDex draneDex;
		AudioService audioService;
		GameConfig configData;
		GridController gridController;
		WorldController worldController;
		PersistenceManager persistenceManager;
		HealController healController;
		MissionController missionController;
		ContainerStateController containerStateController;
		GridRenderController gridRenderController;
		ObjectUITweenController objectUITweenController;
        public bool lockDiscovery;
        /// <summary>
        /// When true, StartExperienceAnimationSequence fills the level-up dialog data but does not
        /// schedule the popup. The other level-up branch in GainExperience does not read this flag.
        /// </summary>
        public bool lockLevelUpPanel;
 
		/// <summary>
		/// Stores the injected controllers only; no service is resolved yet, so the instance cannot
		/// handle actions until Initialize has run.
		/// </summary>
		public ActionController(WorldController worldController, GridController gridController, HealController healController, MissionController missionController, ContainerStateController containerStateController, PersistenceManager persistenceManager, GridRenderController gridRenderController, ObjectUITweenController objectUITweenController)
		{
			this.gridController = gridController;
			this.worldController = worldController;
			this.healController = healController;
			this.persistenceManager = persistenceManager;
			this.missionController = missionController;
			this.containerStateController = containerStateController;
			this.gridRenderController = gridRenderController;
			this.objectUITweenController = objectUITweenController;
		}

		/// <summary>
		/// Pulls the services from the global ServiceLocator and reads the "game_config" record.
		/// Its coinCollectToUITweenTime sets the flight duration of the collected objects that
		/// ExecuteTweenAndDestroy moves.
		/// </summary>
		public void Initialize()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			audioService = ServiceLocator.Instance.GetService<AudioService>();
			configData = dataProvider.GetData<GameConfig>("game_config");
		}

		/// <summary>
		/// Chooses the cell from the trigger's grid cell, or from a random empty cell when the
		/// trigger has none. It returns the iso center of that cell. If the board has no empty
		/// cell, it falls back to the keep object's position, and then to Vector3.zero. The out
		/// cell can therefore be null, and callers must accept a null cell.
		/// </summary>
		Vector3 GetSpawnPosition(Entity trigger, out Cell cell)
		{
			cell = (trigger != null && trigger.hasGrid && trigger.grid.cell != null) ? trigger.grid.cell : worldController.GetRandomEmptyCell();

			var keepObject = MergeKingdomUtils.GetKeepObject();

			Vector3 initPos = Vector3.zero;
			if (cell != null)
			{
				initPos = (Vector3)isoTransform.CartToIsoCenter(cell.row, cell.column);
			}
			else if (keepObject != null)
			{
				initPos = MergeKingdomUtils.GetKeepObject().GetPosition();
			}
			return initPos;
		}

		/// <summary>
		/// Passes a null cell, a zero position and no trigger, so it suits actions whose handlers
		/// need none of these. For example, the dispatcher's default branch only plays the action's
		/// audio clip.
		/// </summary>
		public void HandleAudioAction(string actionId)
		{
			var actionData = dataProvider.GetAction(actionId);
			HandleAction(actionData, null, Vector3.zero, null, null);
		}

		/// <summary>
		/// Resolves the cell the same way as GetSpawnPosition. The start position is the trigger's
		/// view position, or zero when there is no trigger or no view, rather than the cell's
		/// center.
		/// </summary>
		public List<Entity> HandleAction(string actionId, Entity trigger = null, Entity home = null)
		{
			var cell = (trigger != null && trigger.hasGrid && trigger.grid.cell != null) ? trigger.grid.cell : worldController.GetRandomEmptyCell();
			var initPos = trigger != null ? (trigger.hasView ? trigger.GetPosition() : Vector3.zero) : Vector3.zero;
			return HandleAction(actionId, cell, initPos, trigger, home);
		}

		/// <summary>
		/// Here the cell center from GetSpawnPosition is used only when the trigger has no view; a
		/// trigger with a view always supplies its own position.
		/// </summary>
		public List<Entity> HandleAction(ActionData actionData, Entity trigger = null, Entity home = null)
		{
			Cell cell;
			var initPos = GetSpawnPosition(trigger, out cell);

			return HandleAction(actionData, cell, trigger != null && trigger.hasView ? trigger.GetPosition() : initPos, trigger, home);
		}

		/// <summary>
		/// Shorthand that runs the dispatcher with no home entity.
		/// </summary>
		public List<Entity> HandleAction(ActionData actionData, Cell cell, Vector3 pos, Entity trigger = null)
		{
			return HandleAction(actionData, cell, pos, trigger, null);
		}

		/// <summary>
		/// When the trigger has no view, the position falls back to zero, not to the cell's center,
		/// unlike the overload that calls GetSpawnPosition.
		/// </summary>
		public List<Entity> HandleAction(ActionData actionData, Cell cell, Entity trigger = null, Entity home = null)
		{
			return HandleAction(actionData, cell, trigger != null ? (trigger.hasView ? trigger.GetPosition() : Vector3.zero) : Vector3.zero, trigger, home);
		}

		/// <summary>
		/// Converts the grid coordinates to a cell first; GetCell may give null for coordinates off
		/// the board, and the string-id overload then picks a replacement cell.
		/// </summary>
		public List<Entity> HandleAction(string[] actionIds, int row, int column, Vector3 initPos, Entity trigger = null, Entity home = null)
		{
			return HandleAction(actionIds, gridController.GetCell(row, column), initPos, trigger, home);
		}

		/// <summary>
		/// Runs each id in array order with the same cell, position, trigger and home, and
		/// concatenates the results. A null array yields an empty list, never null.
		/// </summary>
		public List<Entity> HandleAction(string[] actionIds, Cell cell, Vector3 initPos, Entity trigger = null, Entity home = null)
		{
			var spawned = new List<Entity>();
			if (actionIds != null)
			{
				foreach (string actionId in actionIds)
					spawned.AddRange(HandleAction(actionId, cell, initPos, trigger, home));
			}
			return spawned;
		}

		/// <summary>
		/// Same as the id-array overload but for a single id addressed by row and column.
		/// </summary>
		public List<Entity> HandleAction(string actionId, int row, int column, Vector3 initPos, Entity trigger = null, Entity home = null)
		{
			return HandleAction(actionId, gridController.GetCell(row, column), initPos, trigger, home);
		}

		/// <summary>
		/// Fills in a null cell from the trigger's grid cell or a random empty cell before
		/// dispatch, so a chained action still gets a target even if its caller had none. If the id
		/// lookup yields null, the dispatcher returns an empty list, which is how an unset
		/// chainedAction ends a chain.
		/// </summary>
		public List<Entity> HandleAction(string actionId, Cell cell, Vector3 initPos, Entity trigger = null, Entity home = null, List<Entity> spawned = null, bool tweenToCellPos = false)
		{
			var actionData = dataProvider.GetAction(actionId);

			if (cell == null)
			{
				cell = (trigger != null && trigger.hasGrid && trigger.grid.cell != null) ? trigger.grid.cell : worldController.GetRandomEmptyCell();
			}
			return HandleAction(actionData, cell, initPos, trigger, home, spawned, tweenToCellPos);
		}

		/// <summary>
		/// Looks up the cell and passes it on as is; a null cell is handed to the handler
		/// unchanged, since this overload does no fallback.
		/// </summary>
		public List<Entity> HandleAction(ActionData actionData, int row, int column, Vector3 initPos, Entity trigger = null, Entity home = null)
		{
			var cell = gridController.GetCell(row, column);
			return HandleAction(actionData, cell, initPos, trigger, home);
		}

		/// <summary>
		/// Central dispatcher. The spawned list is forwarded only to PlayFootprintReveal and the
		/// two unlock actions, and tweenToCellPos only to SPAWN and SPAWN_DUPE. Handlers that
		/// return void (OPEN_UI, COLLECT_COIN, COLLECT_GEMS and both unlocks) add nothing to the
		/// result, even if they create entities along the way. A null actionData returns an empty
		/// list.
		/// </summary>
		public List<Entity> HandleAction(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home = null, List<Entity> spawned = null, bool tweenToCellPos = false)
		{
			var spawnedEntities = new List<Entity>();

			if (actionData != null)
			{
				switch (actionData.type)
				{
					case ActionType.HEAL:
						spawnedEntities.AddRange(Heal(actionData, cell, trigger, home));
						break;

					case ActionType.SPAWN:
						spawnedEntities.AddRange(Spawn(actionData, cell, initPos, trigger, home, tweenToCellPos));
						break;

					case ActionType.SPAWN_DUPE:
						spawnedEntities.AddRange(SpawnDupe(actionData, cell, initPos, trigger, home, tweenToCellPos));
						break;
					// OpenUI only opens the panel, so the action's sound is played here instead.
					case ActionType.OPEN_UI:
						OpenUI(actionData.openViewId);
						audioService.PlayEffect(actionData.audioClipId, 1, 1, false);
						break;

					case ActionType.SPAWN_LOOT:
						spawnedEntities.AddRange(SpawnLootItems(actionData, cell, initPos, trigger, home, true));
						break;
					case ActionType.SPAWN_BUBBLE_LOOT:
						spawnedEntities.AddRange(SpawnLootBubble(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.CONTAINER_SIZE:
						spawnedEntities.AddRange(HandleContainerChange(actionData, cell, initPos, trigger, home));
						break;

					// CollectCoin may create coin bags for overflow, but they are not part of the
					// returned list.
					case ActionType.COLLECT_COIN:
						CollectCoin(actionData, cell, trigger, initPos);
						break;

                    // Shop purchases go through the same Spawn path as SPAWN but without the tween
                    // flag, so purchased objects are placed on their cell directly.
                    case ActionType.PURCHASE_SHOP_ITEM:
                        spawnedEntities.AddRange(Spawn(actionData, cell, initPos, trigger, home));
                        break;

                    case ActionType.WORKER_ACTION:
                        spawnedEntities.AddRange(WorkerAction(actionData, cell, initPos, trigger, home));
                        break;

                    case ActionType.WORKER_CAP_ACTION:
                        spawnedEntities.AddRange(IncreaseWorkerCap(actionData, cell, initPos, trigger, home));
                        break;

					case ActionType.EXPERIENCE:
						spawnedEntities.AddRange(GainExperience(actionData, cell, initPos, trigger, home));
						break;
					// Footprint reveal needs the caller's spawned list, because it checks that the
					// first entity in it has a footprint.
					case ActionType.PLAY_FOOTPRINT_REVEAL:
						spawnedEntities.AddRange(PlayFootprintReveal(actionData, cell, initPos, trigger, home, spawned));
						break;
                    case ActionType.UNLOCK_SHOP:
                        UnlockShopAction(actionData, cell, initPos, trigger, home, spawned);
                        break;
                    case ActionType.SPAWN_COIN_BAG:
                        spawnedEntities.AddRange(SpawnCoinBag(actionData, cell, initPos, trigger, home));
                        break;
                    case ActionType.COLLECT_PERC_COIN_NO_BAG:
                        spawnedEntities.AddRange(CollectCoinPerc(actionData, cell, initPos, trigger, home));
                        break;

                    case ActionType.COLLECT_GEMS:
                        CollectGems(actionData, cell, initPos, trigger, home);
                        break;

                    case ActionType.SPAWN_PERC_COIN_BAG:
						spawnedEntities.AddRange(SpawnPercCoinBag(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.SPAWN_LOOT_POOL:
						spawnedEntities.AddRange(SpawnLootPool(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.INCREASE_FEATHER_QUANTITY:
						spawnedEntities.AddRange(IncreaseFeatherQuantity(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.COLLECT_HERO_TOKEN:
						spawnedEntities.AddRange(CollectHeroToken(actionData, cell, initPos, trigger, home));
						break;

					case ActionType.COLLECT_SC_NO_OVERFLOW:
						spawnedEntities.AddRange(CollectSCNoOverflow(actionData, cell, initPos, trigger));
						break;
					case ActionType.COLLECT_SC_OVERFLOW:
						spawnedEntities.AddRange(CollectSCOverflow(actionData, cell, initPos, trigger));
						break;
					case ActionType.CHANGE_GOLD_CHARGE:
						spawnedEntities.AddRange(ChangeGoldCharge(actionData, cell, initPos, trigger));
						break;
					case ActionType.BATTLE_TOKEN:
						spawnedEntities.AddRange(ChangeBattleTokens(actionData, cell, initPos, trigger));
						break;
					case ActionType.COLLECT_RESOURCE:
						spawnedEntities.AddRange(CollectResource(actionData, cell, initPos, trigger));
						break;
                    case ActionType.UNLOCK_CRAFTING:
                        UnlockCraftingAction(actionData, cell, initPos, trigger, home, spawned);
                        break;
					case ActionType.COLLECT_RANK_COIN:
						spawnedEntities.AddRange(CollectRankCoin(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.FILL_GEM_CHEST_30_DAY:
						spawnedEntities.AddRange(FillGemChest30Day(actionData, cell, initPos, trigger, home));
						break;
					case ActionType.COLLECT_GEM_CHEST_30_DAY:
						spawnedEntities.AddRange(CollectGemChest30Day(actionData, cell, initPos, trigger, home));
						break;
					// Any type without its own handler only plays its audio clip; no chained
					// action runs for it.
					default:
						audioService.PlayEffect(actionData.audioClipId, 1, 1, false);
						break;
				}
			}
			return spawnedEntities;
		}

		/// <summary>
		/// Refills a daily gem chest and counts down its remaining days. Example: a chest with
		/// currentPackValue 0 and dayLeft 3 gets gemPackDailyValue added and drops to dayLeft 2. A
		/// chest whose pack is still uncollected keeps its value and still loses a day.
		/// </summary>
		List<Entity> FillGemChest30Day(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			if(trigger != null && trigger.hasGemChest30Day)
			{
				// The refill happens only when the pack is empty, so uncollected gems never stack
				// beyond one daily pack.
				if(trigger.gemChest30Day.currentPackValue <= 0)
					trigger.gemChest30Day.currentPackValue += dataProvider.GetGameConfig().gemPackDailyValue;
				
				// The day count is decremented and then floored at zero, so repeated fills after
				// the last day keep it at 0.
				trigger.gemChest30Day.dayLeft--;

				if (trigger.gemChest30Day.dayLeft < 0)
					trigger.gemChest30Day.dayLeft = 0;
			}
			
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);
			audioService.PlayEffect(actionData.audioClipId);

			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Pays out a filled gem chest. The payout is the config's gemPackDailyValue, not the
		/// chest's stored pack value. The pack is zeroed first, so a second tap before the next
		/// refill pays nothing.
		/// </summary>
		List<Entity> CollectGemChest30Day(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}
			if (trigger != null && trigger.hasGemChest30Day && trigger.gemChest30Day.currentPackValue > 0)
			{
				var gameConfig = dataProvider.GetGameConfig();
				trigger.gemChest30Day.currentPackValue = 0;
				
				if (actionData.destroyTrigger && trigger != null)
				{
					objectFactory.DestroyGameEntity(trigger);
				}
				audioService.PlayEffect(actionData.audioClipId);
				dataProvider.AddHardCurrency(gameConfig.gemPackDailyValue);
				objectFactory.CreateParticleFX("gemCollect", initPos);
				audioService.PlayEffect(actionData.audioClipId);
				objectFactory.CreateParticleFX(actionData.resultFX, initPos);

				// The remaining day count is sent as the last tracking value, so payouts can be
				// matched to the chest's progress.
				EconomyTracker.TrackEarn("gem", "daily",
					gameConfig.gemPackDailyValue, trigger.gameObject.type.ToString(), trigger.gameObject.id, trigger.gameObject.level,
					trigger.gemChest30Day.dayLeft);
				
				// currentPackValue was set to zero above, so the first half always holds at this
				// point; whether the chest is removed depends on dayLeft having reached zero.
				var destroyChest = trigger.gemChest30Day.currentPackValue <= 0 && trigger.gemChest30Day.dayLeft == 0;

				if(destroyChest && trigger != null)
				{
					objectFactory.DestroyGameEntity(trigger);
				}
			}
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));
			return spawnedEntities;
		}

		/// <summary>
		/// Awards the gold reward of the player's current rank. If the trigger has a game object,
		/// it flies to the top bar and is destroyed; otherwise the earning is logged as a merge
		/// with placeholder values.
		/// </summary>
		List<Entity> CollectRankCoin(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			var player = dataProvider.GetData<PlayerData>("playerData");
			var rankData = dataProvider.GetRankData(player.rankId);
			var rankAmount = rankData.goldReward;
			
			//use this to invoke ui warning
			var position = trigger == null ? initPos : trigger.GetPosition();
			
			// A full treasury only changes the floating text; the currency add below is still
			// called, and how a full treasury is handled is left to AddSoftCurrency.
			if (dataProvider.IsSoftCurrFull())
			{
				objectFactory.ShowFloatingTextInWorld("Treasury full!", position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
			}
			else
			{
				objectFactory.ShowFloatingTextInWorld($"+{rankAmount}", position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
				objectFactory.CreateParticleFX("floatingCoinCollect", initPos);
			}
			
			// The coin bag component is removed before any destruction or tween, so the trigger no
			// longer reports a held amount while it flies to the UI.
			if (trigger != null && trigger.hasCoinBag)
			{
				trigger.RemoveCoinBag();
			}

			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}
			
			dataProvider.AddSoftCurrency(rankAmount);
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);
			
			if (trigger != null && trigger.hasGameObject)
			{
				var triggerData = dataProvider.GetObject(trigger.gameObject.id);
				EconomyTracker.TrackEarn("gold", "tap", rankAmount, triggerData.objectType.ToString(),
					triggerData.id, triggerData.level, -1);

				// The top-bar soft currency widget is converted to a world position so the trigger
				// can be tweened onto it; ExecuteTweenAndDestroy then destroys the trigger when
				// the flight ends.
				Vector3 moveToPos = MergeKingdomUtils.GetUIObjectWorldPosition("top_bar", "softCurrRectTransform");
				SceneAttachment.AttachCoroutine(ExecuteTweenAndDestroy(actionData, trigger, moveToPos, configData.coinCollectToUITweenTime));
			}
			else
			{
				EconomyTracker.TrackEarn("gold", "merge", rankAmount, GameObjectType.NONE.ToString(), "unknown", -1, -1);
			}
			
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Adds the trigger's configured resource count to the player's resource of the trigger's
		/// object type. The floating text and the amount added both come from
		/// GetObjectResourceCount for the trigger's id.
		/// </summary>
		List<Entity> CollectResource(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger)
		{
			var spawnedEntities = new List<Entity>();
			if (trigger != null)
			{
				objectFactory.ShowFloatingTextInWorld("+" + dataProvider.GetObjectResourceCount(trigger.gameObject.id), trigger.GetPosition(), 2.5f, new Color(0.545098f, 0.270588f, 0.0627451f), 65, 100, LeanTweenType.easeInCubic, "floatingText");
				dataProvider.AddResourceOfType(trigger.gameObject.type, dataProvider.GetObjectResourceCount(trigger.gameObject.id));
			}
			// The trigger flies to the wood counter in the top bar, and it is destroyed only in
			// the completion callback, so destroyTrigger takes effect after the 1.3 second flight
			// rather than at once.
			objectUITweenController.MoveToUI(trigger, "top_bar", "woodCurrRectTransform", string.Empty, 10f, 0f, 1.3f, MovementType.Bezier, () => {
				if (actionData.destroyTrigger && trigger != null)
				{
					objectFactory.DestroyGameEntity(trigger);
				}
			});
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			// Saved right away, so the added resource persists even though the trigger's flight is
			// still running.
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, null, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Adds resultCount, which may be negative, to the battle tokens and clamps the total to
		/// [0, maxTokens]. Example: 8 tokens, +5 and max 10 gives 10 and resets the regen timer. A
		/// total of exactly maxTokens does not reset the timer, because the check is strictly
		/// greater.
		/// </summary>
		List<Entity> ChangeBattleTokens(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}
			var gameConfig = dataProvider.GetGameConfig();
			var playerData = dataProvider.GetData<PlayerData>("playerData");
			playerData.currentTokens += actionData.resultCount;
			if(playerData.currentTokens > gameConfig.maxTokens)
			{
				playerData.currentTokens = gameConfig.maxTokens;
				playerData.currentTokenRegenTime = 0f;
			}
			else if(playerData.currentTokens < 0)
			{
				playerData.currentTokens = 0;
			}
			audioService.PlayEffect(actionData.audioClipId);
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, null, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Treats the trigger's object container as a gold store. A positive resultCount adds
		/// charge while the container is not full. A negative one moves stored charge into soft
		/// currency up to the currency cap. A full treasury with a negative count only shows a
		/// warning. The count is then clamped to [0, maxSize] and the container view is refreshed.
		/// </summary>
		List<Entity> ChangeGoldCharge(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger)
		{
			var spawnedEntities = new List<Entity>();
			if (trigger != null && trigger.hasObjectContainer)
			{
				// Capture our container container.
				var objectData = dataProvider.GetObject(trigger.gameObject.id);
				
				var currentCount = trigger.objectContainer.currObjectCount;

				Vector3 floatingPosition = (trigger == null) ? initPos : trigger.GetPosition();
				
				// If we can store more objects, do so.
				if (actionData.resultCount > 0 && !trigger.objectContainer.IsFull())
				{
					// Positive charges are added without checking room; the clamp at the end cuts
					// any excess down to maxSize.
					currentCount += actionData.resultCount;
				}
				// Otherwise we add to our currency grab
				else if (actionData.resultCount < 0 && trigger.objectContainer.currObjectCount > 0 && dataProvider.GetSoftCurrency() < dataProvider.GetMaxSoftCurrCapacity())
				{
					// Determine the gold current storage.
					var storageAmount = Mathf.Abs(actionData.resultCount) > trigger.objectContainer.currObjectCount ? trigger.objectContainer.currObjectCount : actionData.resultCount;
					var goldCurrency = dataProvider.GetSoftCurrency();
					var maxCurrency = dataProvider.GetMaxSoftCurrCapacity();
					var changeAmount = goldCurrency + Mathf.Abs(storageAmount);
					changeAmount = changeAmount > maxCurrency ? maxCurrency : changeAmount;
					var exchangedAmount = changeAmount - goldCurrency;
					
					dataProvider.AddSoftCurrency(exchangedAmount);
					currentCount -= (int) exchangedAmount;

					floatingPosition = (trigger == null) ? initPos : trigger.GetPosition();
					
					if (exchangedAmount > 0)
					{
						EconomyTracker.TrackEarn("gold", "tap", exchangedAmount, objectData.objectType.ToString(),
							objectData.id, objectData.level, -1);
						
						objectFactory.ShowFloatingTextInWorld("+" + (int) exchangedAmount, floatingPosition, 2.5f,
							new Color(255f / 255f, 215f / 255f, 0f / 255f), 65, 100, LeanTweenType.easeInCubic, "floatingText");
						objectFactory.CreateParticleFX("floatingCoinCollect", initPos);
						
						// After a nonzero withdrawal, the container's timed action is switched
						// back on.
						if (trigger.hasTimedAction)
						{
							trigger.timedAction.enabled = true;
						}
					}
				}
				else if (actionData.resultCount < 0 && dataProvider.GetSoftCurrency() >= dataProvider.GetMaxSoftCurrCapacity())
				{
					objectFactory.ShowFloatingTextInWorld("Treasury full!", floatingPosition, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
				}
				
				// Keeps the stored count within [0, maxSize] whichever branch ran.
				currentCount = Mathf.Clamp(currentCount, 0, trigger.objectContainer.maxSize);
				trigger.objectContainer.currObjectCount = currentCount;
				containerStateController.UpdateContainerView(trigger);
			}

			// Destruction comes after the container update, so the view refresh and stored count
			// use the live entity.
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, null, spawnedEntities));

			return spawnedEntities;
		}
		
		/// <summary>
		/// Grants resultCount soft currency. It differs from CollectSCOverflow in that it checks
		/// IsSoftCurrFull for the floating text, and it calls AddSoftCurrency and SavePlayerData
		/// without the extra true argument.
		/// </summary>
		List<Entity> CollectSCNoOverflow(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger)
		{
			var spawnedEntities = new List<Entity>();

			var position = trigger == null ? initPos : trigger.GetPosition();
			if (dataProvider.IsSoftCurrFull())
			{
				objectFactory.ShowFloatingTextInWorld("Treasury full!", position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
			}
			else
			{
				objectFactory.ShowFloatingTextInWorld("+" + actionData.resultCount, position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
				objectFactory.CreateParticleFX("floatingCoinCollect", initPos);
			}
			
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}
			
			audioService.PlayEffect(actionData.audioClipId);
			dataProvider.AddSoftCurrency(actionData.resultCount);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, null, spawnedEntities));

			return spawnedEntities;
		}
		
		/// <summary>
		/// Always shows the gain, whatever the treasury state, and passes true to both
		/// AddSoftCurrency and SavePlayerData. These extra arguments are the only difference in the
		/// calls from CollectSCNoOverflow.
		/// </summary>
		List<Entity> CollectSCOverflow(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger)
		{
			var spawnedEntities = new List<Entity>();

			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}
			
			var position = trigger == null ? initPos : trigger.GetPosition();
			objectFactory.ShowFloatingTextInWorld("+" + actionData.resultCount, position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
			objectFactory.CreateParticleFX("floatingCoinCollect", initPos);
			dataProvider.AddSoftCurrency(actionData.resultCount, true);
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData(true);
			
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, null, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// The trigger must be non-null, since its object id is read first. A token goes to the
		/// hero pedestal named by the trigger's heroPedestalTarget while that pedestal is below its
		/// maximum. Otherwise it goes into the player's hero stones for an existing hero entity of
		/// the resultId type. If neither target exists, the method returns early and the trigger is
		/// left untouched.
		/// </summary>
		List<Entity> CollectHeroToken(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnEntities = new List<Entity>();
			var data = dataProvider.GetData<PlayerData>("playerData");

			ObjectDataVO triggerObj = dataProvider.GetObject(trigger.gameObject.id);			

			Vector3 moveToPos = Vector3.zero;

			ObjectDataVO heroData = dataProvider.GetObject(actionData.resultId);
			ObjectDataVO harvesterdObjectData = dataProvider.GetObject(heroData.hutHarvesterId);
			GameObjectType harvestedObjType = heroData.objectType;
			Entity harvestedEntity = worldController.GetEntityOfType(harvestedObjType);

			ObjectDataVO pedestalObjectData = dataProvider.GetObject(triggerObj.heroPedestalTarget);
            Entity pedestalEntity = worldController.GetEntityOfType(pedestalObjectData.objectType, true);

			if(pedestalEntity != null && pedestalEntity.hasHeroPedestal && !pedestalEntity.heroPedestal.HasReachedMax())
			{
				moveToPos = pedestalEntity.GetPosition();
				// A resultCount of zero or below still counts as one charge, so every token adds
				// at least one.
				pedestalEntity.heroPedestal.currentCharges += (actionData.resultCount > 0) ? actionData.resultCount : 1;
				GameTracker.TrackHeroStone(harvestedObjType, "pedestal_gain", pedestalEntity.heroPedestal.currentCharges);

				if(pedestalEntity.heroPedestal.HasReachedMax())
					MergeKingdomUtils.DelayedCall(configData.coinCollectToUITweenTime, () =>
					{
						MergeKingdomUtils.DelayedCall(1.0f, () =>
						{
							HandleAction(pedestalObjectData.actionOnPedestalFilled, pedestalEntity.cell, pedestalEntity.GetPosition(), pedestalEntity, home, spawnEntities);
						});
					});
			}
			else if(harvestedEntity != null)
			{
				moveToPos = harvestedEntity.GetPosition();
				data.AddHeroStone(harvesterdObjectData.rootStoneId, (actionData.resultCount > 0) ? actionData.resultCount : 1);

				// The stone entry is read back after AddHeroStone, so tracking reports the new
				// total together with the hero's current power.
				var stoneData = data.cummulativeHeroStones.Find(c => c.stoneId == harvesterdObjectData.rootStoneId);
				var heroPower = dataProvider.GetHeroPower(harvesterdObjectData.objectType, harvestedEntity.heroLevel.experience,
					harvestedEntity.heroLevel.promotionLevel, harvestedEntity.heroLevel.starLevel, harvestedEntity.gearHolder.GetAllGearsId());

				GameTracker.TrackHeroStone(harvesterdObjectData.objectType, "hero_gain", stoneData.amount,
					harvestedEntity.heroLevel.starLevel, heroPower);
			}
			else
			{
				return spawnEntities;
			}

			// Ensures the player data has an entry for the root stone id, even in the pedestal
			// branch where no stones were added to the player.
			if (data.cummulativeHeroStones.Find(c => c.stoneId == harvesterdObjectData.rootStoneId) == null)
			{
				data.AddHeroStone(harvesterdObjectData.rootStoneId, 0);
			}

			// The timed action is removed before the token starts flying to its target.
			if (trigger.hasTimedAction)
			{
				trigger.RemoveTimedAction();
			}
			
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);

			// The token flies to the pedestal or hero position picked above and is destroyed when
			// the flight ends.
			SceneAttachment.AttachCoroutine(ExecuteTweenAndDestroy(actionData, trigger, moveToPos, configData.coinCollectToUITweenTime));

			audioService.PlayEffect(actionData.audioClipId);

			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnEntities));
			return spawnEntities;
		}

		/// <summary>
		/// Adds resultCount to the feather count and clamps it to [0, the maximum for the current
		/// player level]. Example: 8 feathers, +5 and a level cap of 10 gives 10; -20 gives 0.
		/// Nothing is saved here.
		/// </summary>
		List<Entity> IncreaseFeatherQuantity(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnEntities = new List<Entity>();
			var data = dataProvider.GetData<PlayerData>("playerData");
			data.currentFeatherQuantity += actionData.resultCount;
			int maxFeatherQuantity = dataProvider.GetMaxFeatherQuantityForLevel(dataProvider.GetPlayerLevel());
			data.currentFeatherQuantity = Mathf.Clamp(data.currentFeatherQuantity, 0, maxFeatherQuantity);
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			spawnEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnEntities));
			return spawnEntities;
		}

		/// <summary>
		/// Draws one loot entry from the weighted pool and runs it as a SPAWN_LOOT action that
		/// copies the original's FX, audio, destroy flag, tutorial event and chained action. The
		/// chain therefore runs once, inside SpawnLootItems, and not again here.
		/// </summary>
		List<Entity> SpawnLootPool(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var lootData = dataProvider.GetWeightedLootDataFromPool(actionData.lootPoolId);
			var lootItemData = new ActionData
			{
				id = "SpawnLootPool",
				type = ActionType.SPAWN_LOOT,
				spawnLootId = lootData.id,
				resultFX = actionData.resultFX,
				resultCount = actionData.resultCount,
				destroyTrigger = actionData.destroyTrigger,
				audioClipId = actionData.audioClipId,
				chainedAction = actionData.chainedAction,
				tutorialEvent = actionData.tutorialEvent
			};
			return HandleAction(lootItemData, cell, initPos, trigger, home);
		}

		/// <summary>
		/// coinCap is resultCount percent of the soft currency capacity. Example: capacity 1000 and
		/// resultCount 25 give a bag worth 250. With an empty cell, a coin bag holding and showing
		/// coinCap is spawned. Without one, a single coin object is spawned instead, and the method
		/// returns early without its audio, tutorial event or chained action.
		/// </summary>
		List<Entity> SpawnPercCoinBag(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			var coinCap = (int)(dataProvider.GetMaxSoftCurrCapacity() * actionData.resultCount / 100);

			if (worldController.GetRandomEmptyCell() == null)
			{
				//Find coin with max value smaller than we have
				var coinList = dataProvider.GetObjects(GameObjectType.COIN);
				string bestID = string.Empty;
				// The first coin seeds bestID, and each later coin whose goldValue is below
				// coinCap replaces it. The choice is the last such coin in list order, or the
				// first coin if none is below the cap.
				foreach (var coin in coinList)
				{
					if (string.IsNullOrEmpty(bestID) || coin.goldValue < coinCap)
					{
						bestID = coin.id;
					}
				}

				if (!string.IsNullOrEmpty(bestID))
				{
					var spawnAction = new ActionData
					{
						resultId = bestID,
						type = ActionType.SPAWN,
						resultCount = 1
					};

					spawnedEntities.AddRange(HandleAction(spawnAction, cell, initPos, trigger, home, spawnedEntities));
					return spawnedEntities;
				}
			}
			else
			{
				// The bag comes from a data-defined spawn action run without a trigger, so the bag
				// spawn does not destroy this action's trigger.
				var spawnedCoinBags = HandleAction("spawn_coin_bag_in_code", cell, initPos);
				foreach (Entity bag in spawnedCoinBags)
				{
					bag.AddCoinBag(coinCap);
					bag.viewObject.GetComponent<ViewText>().SetText(MergeKingdomUtils.GetFormattedCeilingValue(coinCap));
				}
			}
			
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));
			return spawnedEntities;
		}
		
		/// <summary>
		/// changeAmount is resultCount percent of the currency capacity, using double division
		/// before truncation. Example: capacity 1500 and 10 give 150. The rest follows
		/// CollectRankCoin: a warning or a gain text, coin bag removal, an optional destroy, the
		/// currency add, tracking and the flight to the top bar.
		/// </summary>
		List<Entity> CollectCoinPerc(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			var maxValue = dataProvider.GetMaxSoftCurrCapacity();
			var changeAmount = (int) (maxValue * actionData.resultCount / 100.0);

			if (dataProvider.IsSoftCurrFull())
			{
				var position = trigger == null ? initPos : trigger.GetPosition();
				objectFactory.ShowFloatingTextInWorld("Treasury full!", position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
			}
			else
			{
				var position = trigger == null ? initPos : trigger.GetPosition();
				objectFactory.ShowFloatingTextInWorld("+" + changeAmount, position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
				objectFactory.CreateParticleFX("floatingCoinCollect", initPos);
			}
			
			if (trigger != null && trigger.hasCoinBag)
			{
				trigger.RemoveCoinBag();
			}

			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			dataProvider.AddSoftCurrency(changeAmount);
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);
			
			if (trigger != null && trigger.hasGameObject)
			{
				var triggerData = dataProvider.GetObject(trigger.gameObject.id);
				EconomyTracker.TrackEarn("gold", "tap", changeAmount, triggerData.objectType.ToString(),
					triggerData.id, triggerData.level, -1);

				Vector3 moveToPos = MergeKingdomUtils.GetUIObjectWorldPosition("top_bar", "softCurrRectTransform");
				SceneAttachment.AttachCoroutine(ExecuteTweenAndDestroy(actionData, trigger, moveToPos, configData.coinCollectToUITweenTime));
			}
			else
			{
				EconomyTracker.TrackEarn("gold", "merge", changeAmount, GameObjectType.NONE.ToString(), "unknown", -1, -1);
			}
			
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));
			return spawnedEntities;
		}

		/// <summary>
		/// Spawns a coin bag holding resultCount. The single-coin fallback is used only when both
		/// the given cell is null and the board has no empty cell; a non-null cell always takes the
		/// bag branch.
		/// </summary>
		List<Entity> SpawnCoinBag(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (cell == null && worldController.GetRandomEmptyCell() == null)
			{
				//Find coin with max value smaller than we have
				var coinList = dataProvider.GetObjects(GameObjectType.COIN);
				string bestID = string.Empty;
				foreach (var coin in coinList)
				{
					if (string.IsNullOrEmpty(bestID) || coin.goldValue < actionData.resultCount)
					{
						bestID = coin.id;
					}
				}

				if (!string.IsNullOrEmpty(bestID))
				{
					var spawnAction = new ActionData
					{
						resultId = bestID,
						type = ActionType.SPAWN,
						resultCount = 1
					};

					spawnedEntities.AddRange(HandleAction(spawnAction, cell, initPos, trigger, home, spawnedEntities));
					return spawnedEntities;
				}
			}
			else
			{
				var spawnedCoinBags = HandleAction("spawn_coin_bag_in_code", cell, initPos);
				foreach (Entity bag in spawnedCoinBags)
				{
					bag.AddCoinBag(actionData.resultCount);
					bag.viewObject.GetComponent<ViewText>().SetText(MergeKingdomUtils.GetFormattedCeilingValue(actionData.resultCount));
				}
			}
			
			audioService.PlayEffect(actionData.audioClipId);
			
			TutorialSystem.Notify(actionData.tutorialEvent);

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));
			return spawnedEntities;
		}
		
        /// <summary>
        /// Grants resultCount hard currency. Trigger-based collections are tracked as taps and
        /// trigger-less ones as merges. The chained action still runs, but its entities are
        /// discarded because this handler returns nothing.
        /// </summary>
        void CollectGems(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
        {
            var spawnedEntities = new List<Entity>();

            if (trigger != null)
            {
	            EconomyTracker.TrackEarn("gem", "tap", actionData.resultCount, trigger.gameObject.type.ToString(),
		            trigger.gameObject.id, trigger.gameObject.level, -1);
            }
            else
            {
	            EconomyTracker.TrackEarn("gem", "merge", actionData.resultCount, GameObjectType.NONE.ToString(), "unknown", -1, -1);
            }

            if (actionData.destroyTrigger && trigger != null)
            {
                objectFactory.DestroyGameEntity(trigger);
            }

			audioService.PlayEffect(actionData.audioClipId);
			dataProvider.AddHardCurrency(actionData.resultCount);
			objectFactory.CreateParticleFX(actionData.resultFX, initPos);

			TutorialSystem.Notify(actionData.tutorialEvent);

			HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities);
		}

		/// <summary>
		/// Collects a coin or coin bag: the amount is the bag's held value when the trigger has a
		/// CoinBag, else resultCount. When the treasury is full, it only shows a warning and leaves
		/// the trigger in place. Otherwise a trigger always flies to the gold counter and is
		/// destroyed, whatever destroyTrigger says. The collect-coin tutorial event is sent on both
		/// paths.
		/// </summary>
		void CollectCoin(ActionData actionData, Cell cell, Entity trigger, Vector3 pos)
		{
			if (!dataProvider.IsSoftCurrFull())
			{
				var maxValue = dataProvider.GetMaxSoftCurrCapacity();
				var goldCurrency = dataProvider.GetSoftCurrency();
				var changeAmount = (trigger != null && trigger.hasCoinBag) ? trigger.coinBag.heldAmount : actionData.resultCount;
				// Example: cap 1000, gold 900, amount 250 gives a leftover of 150, so a new coin
				// bag is spawned for the excess, while the full amount is still passed to
				// AddSoftCurrency below.
				var leftoverAmount = goldCurrency + changeAmount - maxValue;
				
				//Add excess to coin bag
				if (leftoverAmount > 0)
				{
					// The overflow bag lands on the trigger's own cell when it has one, else on a
					// random empty cell. When neither exists, no bag is made.
					var spawnBagCell = trigger != null && trigger.hasGrid && trigger.grid.cell != null ? trigger.grid.cell : worldController.GetRandomEmptyCell();

					if (spawnBagCell != null)
					{
						// A trigger with a view makes the bag appear to emerge from the coin;
						// otherwise it starts at the center of its target cell.
						var initPos = trigger != null && trigger.hasView ? trigger.GetPosition() : (Vector3) isoTransform.CartToIsoCenter(spawnBagCell.row, spawnBagCell.column);
						var spawnedCoinBags = HandleAction("spawn_coin_bag_in_code", spawnBagCell, initPos);
						foreach (Entity bag in spawnedCoinBags)
						{
							bag.AddCoinBag((int)leftoverAmount + 1);
							bag.viewObject.GetComponent<ViewText>().SetText(MergeKingdomUtils.GetFormattedCeilingValue(leftoverAmount));
						}
					}
				}

				if (trigger != null && trigger.hasCoinBag)
				{
					trigger.RemoveCoinBag();
				}
				
				// Add to our soft currency value.
				dataProvider.AddSoftCurrency(changeAmount);
				objectFactory.CreateParticleFX(actionData.resultFX, pos);

				if (trigger != null)
				{
					var data = dataProvider.GetObject(trigger.gameObject.id);
					EconomyTracker.TrackEarn("gold", "tap", changeAmount, data.objectType.ToString(),
						data.id, data.level, -1);
					objectUITweenController.MoveToUI(trigger, "top_bar", "softCurrRectTransform", string.Empty, 10f, 0f, 1.3f, MovementType.Bezier, () => {
						objectFactory.DestroyGameEntity(trigger);
					});
				}
				else
				{
					EconomyTracker.TrackEarn("gold", "merge", changeAmount, GameObjectType.NONE.ToString(), "unknown", -1, -1);
				}

				audioService.PlayEffect(actionData.audioClipId);
				
				HandleAction(actionData.chainedAction, cell, pos, trigger);
			}
			else
			{
				var position = trigger == null ? pos : trigger.GetPosition();
				objectFactory.ShowFloatingTextInWorld("Treasury full!", position, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
			}
			
			var tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			TutorialSystem.Notify(tutorialEvents.collectCoin);
		}
		
		/// <summary>
		/// Flies a collected entity to moveToPos and destroys it afterwards. During the flight its
		/// grid cell is locked and it is drawn on the AboveUI sorting layer. Retaining it with this
		/// controller as owner keeps Entitas from returning it to the pool while the coroutine
		/// still refers to it. A null trigger only yields one frame.
		/// </summary>
		IEnumerator ExecuteTweenAndDestroy(ActionData actionData, Entity trigger, Vector3 moveToPos, float duration)
		{
			if (trigger != null)
			{
				if (trigger.hasGrid && trigger.grid.cell != null)
				{
					trigger.grid.cell.IsLocked = true;
				}
				
				// A second retain by the same owner throws in Entitas; the exception is caught and
				// written to the console, so overlapping tweens on one entity keep going.
				try
				{
					trigger.Retain(this);
				}
				catch (EntityIsAlreadyRetainedByOwnerException exception)
				{
					Console.WriteLine(exception.Message);
				}

				MergeKingdomUtils.SetEntitySpriteSortingLayer(trigger, "AboveUI");
				trigger.MoveToPosition(moveToPos, duration, Easing.Functions.CircularEaseOut);
				objectFactory.CreateParticleFX(actionData.resultFX, trigger.GetPosition());
				// The shop tab and soft currency UI states are refreshed as the flight starts, so
				// affordability reflects the currency already added by the caller.
				UIDataContext.UpdateItemStatesForSelectedTab();
				UIDataContext.UpdateAvailableSoftCurrState();
				
				yield return new WaitForSeconds(duration);
				
				if (trigger != null)
				{
					MergeKingdomUtils.SetEntitySpriteSortingLayer(trigger, "ObjectLayer");
				}

				// A release without a matching retain is likewise caught and only logged, so the
				// unlock and destroy steps below still run.
				try
				{
					trigger.Release(this);
				}
				catch (EntityIsNotRetainedByOwnerException exception)
				{
					Console.WriteLine(exception.Message);
				}

				// The cell is unlocked before destruction, so the freed cell can take new objects
				// again.
				if (trigger != null && trigger.hasGrid && trigger.grid.cell != null)
				{
					trigger.grid.cell.IsLocked = false;
				}

				if (trigger.hasView)
				{
					objectFactory.CreateParticleFX(actionData.resultFX, trigger.GetPosition());
				}

				objectFactory.DestroyGameEntity(trigger);
			}
			else
			{
				yield return null;
			}
		}

		/// <summary>
		/// With a cell, this heals only if some dead cell exists near it. It starts resultCount
		/// healing coroutines, each given the resultId object's landHealingPower and the action's
		/// cell; the dead cell found serves only as the existence check. Without a cell, it skips
		/// healing and runs the chain through the trigger-based overload, which picks its own cell.
		/// </summary>
		List<Entity> Heal(ActionData actionData, Cell cell, Entity trigger, Entity home)
		{
			if (cell != null)
			{
				var pos = isoTransform.CartToIsoCenter(cell.row, cell.column);

				// Get bubbles that we are able to heal.
				var deadCell = worldController.GetClosestDeadCell(cell.row, cell.column);

				// Only heal if we are possible and we actually have cells to heal.
				if (deadCell != null)
				{
					var healedObject = dataProvider.GetObject(actionData.resultId);
					objectFactory.CreateParticleFX(actionData.resultFX, pos);

					// Iterate over our dead cells and heal them.
					for (int i = 0; i < actionData.resultCount; i++)
					{
						IEnumerator healing = healController.Heal(healedObject, healedObject.landHealingPower, cell);
						SceneAttachment.AttachCoroutine(healing);
					}

					if (actionData.destroyTrigger && trigger != null)
					{
						objectFactory.DestroyGameEntity(trigger);
					}
					
					TutorialSystem.Notify(actionData.tutorialEvent);

					audioService.PlayEffect(actionData.audioClipId);
				}

				// The chained action gets the cell's iso center as its position, whether or not
				// any healing happened.
				return HandleAction(actionData.chainedAction, cell, pos, trigger, home);
			}
            else
            {
                return HandleAction(actionData.chainedAction, trigger, home);
            }
		}

		/// <summary>
		/// Spawns resultCount grid duplicates of resultId, but only if the board has at least that
		/// many empty cells; otherwise none is placed. The mission event is raised with resultCount
		/// whenever the object data exists, whether or not entities were placed.
		/// </summary>
		List<Entity> SpawnDupe(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, bool tweenToPosition = false)
		{
			var spawnedEntities = new List<Entity>();

			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			var objectData = dataProvider.GetObject(actionData.resultId);
			var emptyCells = gridController.GetAllEmptyCells();
			if (objectData != null && (emptyCells.Count >= actionData.resultCount))
			{
				for (int i = 0; i < actionData.resultCount; i++)
				{
					// The trigger's own cell is reused only when destroyTrigger is set, since the
					// trigger was destroyed first, and only if the cell passes every free check.
					// The check runs again each iteration, and otherwise the nearest empty cell is
					// taken.
					bool isCellFree = (cell != null && !cell.IsVoidCell() && cell.IsEmpty() && !cell.IsDead() && !cell.IsLocked);
					bool useTriggerCell = actionData.destroyTrigger && isCellFree;
					var newCell = useTriggerCell ? cell : (cell != null ? worldController.GetClosestEmptyCell(cell.row, cell.column) : null);

					// Create new object.
					var entity = objectFactory.CreateGridDupeEntity(objectData);

					if (newCell != null && entity != null)
					{
						// Set ourselves on the board.
						if (entity.hasGrid)
						{
							entity.grid.cell = newCell;
							// The entity first appears at the start position and is then put on
							// its cell, with a tween when requested, so it visibly travels from
							// the trigger to the cell.
							entity.SetPosition(initPos);
							if (tweenToPosition)
							{
								worldController.SetEntityPosition(entity, newCell.row, newCell.column, null, tweenToPosition);
							}
							else
							{
								worldController.SetEntityPosition(entity, newCell.row, newCell.column);
							}
						 }

						objectFactory.CreateParticleFX(actionData.resultFX, initPos);
	
						// Play our sound.
						audioService.PlayEffect(actionData.audioClipId);

						// Mark as healed to avoid our healing behaviour from taking us... but healed already as we've just spawned.
						entity.isEntityIsHealed = true;

						if (entity != null)
						{
							spawnedEntities.Add(entity);
						}
					}
				}
			}

			// Handle our accomplishing the mission after spawning the correct objects.
			if (objectData != null)
			{
				missionController.HandleMissionEvent(MissionType.CREATE, actionData.resultCount, objectData.id, objectData.objectType, initPos);
			}
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Creates resultCount objects of resultId. An ONGROUND object facing fewer empty cells
		/// than resultCount gets a loot bubble, tossed up to three units from the start position,
		/// to collect the grid objects that find no cell. Only entities that got a cell and carry
		/// the expected id are placed, run their actionOnSpawn and are returned. Harvesters and
		/// heroes are created even without a cell, but they are then neither placed nor returned.
		/// </summary>
		List<Entity> Spawn(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, bool tweenToPosition = false)
		{
			var spawnedEntities = new List<Entity>();

			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			var objectData = dataProvider.GetObject(actionData.resultId);
			var emptyCells = gridController.GetAllEmptyCells();
			Entity lootBubble = null;

			// Create our lootbubble if we can't spawn objects.
			if (objectData != null && objectData.spawnType == SpawnType.ONGROUND && emptyCells.Count < actionData.resultCount)
			{
				var bubbleData = dataProvider.GetObject("loot_bubble_0");
				lootBubble = objectFactory.CreateLootBubbleEntity(bubbleData);
				objectFactory.CreateParticleFX(actionData.resultFX, initPos);
				lootBubble.SetPosition(initPos);
				lootBubble.MoveToPosition(initPos + (Vector3) UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(1f, 3f), 1f, Easing.Functions.BackEaseOut);
			}

			for (int i = 0; i < actionData.resultCount; i++)
			{
				// Example: resultCount 3 with one empty cell. Iterations proceed while
				// GetClosestEmptyCell still finds a cell, and after that the remaining ids go into
				// the bubble through SpawnEntity.
				bool isCellFree = (cell != null && !cell.IsVoidCell() && cell.GetOccupant() == null && !cell.IsDead() && !cell.IsLocked);
				bool useTriggerCell = actionData.destroyTrigger && isCellFree;
				var newCell = useTriggerCell ? cell : (cell != null ? worldController.GetClosestEmptyCell(cell.row, cell.column) : null);

				// Create new object.
				var entity = SpawnEntity(initPos, home, objectData, newCell, lootBubble);
				if (newCell != null && entity != null && entity.gameObject.id == actionData.resultId)
				{
					// Set ourselves on the board.
					if (entity.hasGrid)
					{
						entity.grid.cell = newCell;
						entity.SetPosition(initPos);
						if (tweenToPosition)
						{
							worldController.SetEntityPosition(entity, newCell.row, newCell.column, null, tweenToPosition);
						}
						else
						{
							worldController.SetEntityPosition(entity, newCell.row, newCell.column);
						}
					 }

					objectFactory.CreateParticleFX(actionData.resultFX, initPos);
					var isoPos = (Vector3) isoTransform.CartToIsoCenter(newCell.row, newCell.column);
					// Each placed entity runs its own actionOnSpawn as both trigger and home,
					// positioned at its cell's center rather than at the spawn origin.
					HandleAction(objectData.actionOnSpawn, newCell, isoPos, entity, entity);
					audioService.PlayEffect(actionData.audioClipId);

					// Mark as healed to avoid our healing behaviour from taking us... but healed already as we've just spawned.
					entity.isEntityIsHealed = true;

					if (entity != null)
					{
						spawnedEntities.Add(entity);
					}

					// Spawning an object linked to a hero stone also marks that stone item as
					// discovered.
					if (!string.IsNullOrEmpty(objectData.heroStoneTarget))
					{
						dataProvider.DiscoverItem(objectData.heroStoneTarget);
					}
				}
			}

			// Handle our accomplishing the mission after spawning the correct objects.
			if (objectData != null)
			{
				missionController.HandleMissionEvent(MissionType.CREATE, actionData.resultCount, objectData.id, objectData.objectType, initPos);
			}
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Picks the factory by kind: harvesters for PEASANT, knights for heroes, and grid entities
		/// otherwise, but only when a cell is given. A grid object with no cell adds its id to the
		/// loot bubble if there is one and returns null. Every hero spawn triggers a server save,
		/// and every created entity gets the start position and a "spawned_" tutorial event.
		/// </summary>
		Entity SpawnEntity(Vector3 initPos, Entity home, ObjectDataVO objectData, Cell spawnCell, Entity lootBubble = null)
		{
			// Create new entity off of our object data.
			Entity entity = null;
			if (objectData.objectType == GameObjectType.PEASANT)
			{
				entity = objectFactory.CreateHarvesterEntity(objectData, null, home);
			}
			else if (dataProvider.IsHero(objectData.id))
			{
				entity = objectFactory.CreateKnightEntity(objectData, null, home);
			}
			else
			{
				if (spawnCell != null)
				{
					entity = objectFactory.CreateGridEntity(objectData, null, true, spawnCell);
				}

				// Otherwise add to our lootbubble if we have one.
				else if (lootBubble != null)
				{
					lootBubble.lootContainer.loot.Add(objectData.id);
				}
			}

			if (dataProvider.IsHero(objectData.id))
			{
				persistenceManager.SaveServerPlayerData();
			}

			// Set ourselves as existing.
			if (entity != null)
			{
				entity.SetPosition(initPos);
				TutorialSystem.Notify("spawned_" + objectData.id);
			}

			return entity;
		}

		/// <summary>
		/// Releases the items stored in a loot bubble trigger onto the board. It does nothing
		/// without a loot container, and only shows "No Space!" when the area around the cell has
		/// no free space. The bubble is destroyed only once its list is empty, so items that found
		/// no cell wait for a later tap.
		/// </summary>
		List<Entity> SpawnLootBubble(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (trigger == null || trigger.hasLootContainer == false)
				return spawnedEntities;

			if (!worldController.IsThereFreeSpaceNearCell(cell))
			{
				objectFactory.ShowFloatingTextInWorld("No Space!", initPos, 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
				return spawnedEntities;
			}

			var loot = trigger.lootContainer.loot;
			int lootAmount = loot.Count;

			// Walks the loot list backwards so that RemoveAt on the current index does not shift
			// items not yet visited.
			for (int i = lootAmount - 1; i >= 0; i--)
			{
				string lootId = loot[i];

				bool isCellFree = (cell != null && !cell.IsVoidCell() && cell.IsEmpty() && !cell.IsDead() && !cell.IsLocked);
				bool useTriggerCell = actionData.destroyTrigger && isCellFree;
				var newCell = useTriggerCell ? cell : (cell != null ? worldController.GetClosestEmptyCell(cell.row, cell.column) : null);

				// Create new object.
				ObjectDataVO data = dataProvider.GetObject(lootId);

				// No loot bubble is passed, so an item without a cell simply stays in this
				// bubble's list instead of moving to a new one.
				Entity entity = SpawnEntity(initPos, home, data, newCell);

				if (newCell != null && entity != null)
				{
					// Set ourselves on the board.
					entity.grid.cell = newCell;
					worldController.SetEntityPosition(entity, newCell.row, newCell.column);

					objectFactory.CreateParticleFX(actionData.resultFX, initPos);
					var isoPos = (Vector3)isoTransform.CartToIsoCenter(newCell.row, newCell.column);
					HandleAction(data.actionOnSpawn, newCell, isoPos, entity, entity);

					// Mark as healed to avoid our healing behaviour from taking us... but healed already as we've just spawned.
					entity.isEntityIsHealed = true;

					// Remove from our loot.
					loot.RemoveAt(i);

					// Play our sound.
					audioService.PlayEffect(actionData.audioClipId);
				}

				if (entity != null)
				{
					spawnedEntities.Add(entity);
				}
			}

			if (loot.Count <= 0)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));

			return spawnedEntities;
		}

		/// <summary>
		/// Expands a loot table into single SPAWN actions. item and count are parallel lists; items
		/// [a, b] with counts [2, 1] give three spawns. The built actions carry no chain or destroy
		/// flag, so only this loot action's own chain runs, once at the end.
		/// </summary>
		List<Entity> SpawnLootItems(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, bool tweenToCellPos = false)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			var lootData = dataProvider.GetLootData(actionData.spawnLootId);
			for(int j = 0; j < lootData.item.Count; j++)
			{
				var itemId = lootData.item[j];
				var amountToSpawn = lootData.count[j];
				for(int i = 0; i < amountToSpawn; i++)
				{
					ActionData spawnAction = new ActionData
					{
						id = "SpawnLootItems",
						audioClipId = actionData.audioClipId,
						resultCount = 1,
						resultFX = actionData.resultFX,
						resultId = itemId,
						type = ActionType.SPAWN
					};
					spawnedEntities.AddRange(HandleAction(spawnAction, cell, initPos, trigger, home));
				}
			}

			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));

			return spawnedEntities;
		}

		/// <summary>
		/// Adjusts the stored count of an object container; the container argument must be
		/// non-null, as it is dereferenced first. Only a negative resultCount with stock present
		/// releases objects. Example: count 3 and resultCount -2 release 2 objects and leave 1. A
		/// positive resultCount only raises the count, capped at maxSize.
		/// </summary>
		public List<Entity> HandleContainerChange(ActionData actionData, Cell cell, Vector3 initPos, Entity container, Entity home)
		{
			var spawnedEntities = new List<Entity>();

			if (container.hasObjectContainer)
			{
				var objectData = dataProvider.GetObject(container.objectContainer.containedObjectId);
				if (objectData != null)
				{
					var currentCount = container.objectContainer.currObjectCount;
					var newCount = currentCount + actionData.resultCount;
					
					// A full container can still change when the new count falls below maxSize.
					// Example: max 5 and count 5 reject +1, since 6 is not below 5, but accept -1,
					// giving 4.
					var canChange = !container.objectContainer.IsFull() || (newCount < container.objectContainer.maxSize);
					if (canChange)
					{
						int clampDifference = 0;
						if (actionData.resultCount < 0 && currentCount > 0)
						{
							clampDifference = (-1 * actionData.resultCount);
						}
						clampDifference = Mathf.Clamp(clampDifference, 0, container.objectContainer.maxSize);
						if (clampDifference > 0)
						{
							audioService.PlayEffect(actionData.audioClipId);

							var emptyCells = gridController.GetAllEmptyCells();
							Entity lootBubble = null;

							// Create our lootbubble if we can't spawn objects.
							if (emptyCells.Count < 1)
							{
								var bubbleData = dataProvider.GetObject("loot_bubble_0");
								lootBubble = objectFactory.CreateLootBubbleEntity(bubbleData);
								objectFactory.CreateParticleFX(actionData.resultFX, initPos);
								lootBubble.SetPosition(initPos);
								lootBubble.MoveToPosition(initPos + (Vector3) UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(1f, 3f), 1f, Easing.Functions.BackEaseOut);
								for (int i = 0; i < clampDifference; i++)
								{
									lootBubble.lootContainer.loot.Add(objectData.id);
								}
							}
							else
							{
								for (int i = 0; i < clampDifference; i++)
								{
									// If we already have a cell, try and take it.
									bool isCellFree = (cell != null && !cell.IsVoidCell() && cell.IsEmpty() && !cell.IsDead() && !cell.IsLocked);
									bool useTriggerCell = actionData.destroyTrigger && isCellFree;
									var newCell = useTriggerCell ? cell : (cell != null ? worldController.GetClosestEmptyCell(cell.row, cell.column) : null);
									var entity = SpawnEntity(initPos, home, objectData, newCell, lootBubble);

									// Only spawn if we've got an empty cell available to us.
									if (newCell != null && entity != null)
									{
										// Set ourselves on the board.
										entity.grid.cell = newCell;
										worldController.SetEntityPosition(entity, newCell.row, newCell.column);

										objectFactory.CreateParticleFX(actionData.resultFX, initPos);
										var isoPos = (Vector3) isoTransform.CartToIsoCenter(newCell.row, newCell.column);
										HandleAction(objectData.actionOnSpawn, newCell, isoPos, entity, entity);
									}
	
									if (entity != null)
									{
										spawnedEntities.Add(entity);
									}
								}
							}
						}

						// Clamp our current object count.
						newCount = Mathf.Clamp(newCount, 0, container.objectContainer.maxSize);

						// Update our container with our object.
						container.objectContainer.currObjectCount = newCount;
						containerStateController.UpdateContainerView(container);

						// Handle our accomplishing the mission after spawning the correct objects.
						if (objectData != null)
						{
							// The mission is credited with the number of released objects, so a
							// pure refill credits zero.
							missionController.HandleMissionEvent(MissionType.CREATE, clampDifference, objectData.id, objectData.objectType, initPos);
						}
						
						TutorialSystem.Notify(actionData.tutorialEvent);
						persistenceManager.SavePlayerData();
					}
				}
			}

			// destroyTrigger removes the container even when canChange was false and nothing
			// changed.
			if (actionData.destroyTrigger && container != null)
			{
				objectFactory.DestroyGameEntity(container);
			}

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, container, home, spawnedEntities));

			return spawnedEntities;
		}

		/// <summary>
		/// Opens the panel for viewId through the draneDex service.
		/// </summary>
		public void OpenUI(string viewId)
		{
			draneDex.OpenPanelView(viewId);
		}

		/// <summary>
		/// Changes the harvester action count. A resultCount of zero skips the change but still
		/// notifies, saves, plays audio and chains. Besides the fill-up value noted below,
		/// resultCount is added directly, and negative values subtract without a floor here.
		/// </summary>
		List<Entity> WorkerAction(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			if (Mathf.Abs(actionData.resultCount) > 0)
			{
				var data = dataProvider.GetData<PlayerData>("playerData");

                // At this point resultCount 7122 (yay) is used to fill up instantly
                if(actionData.resultCount == 7122)
                {
                    // The fill-up only acts when actions are below the maximum, so a full worker
                    // gets no tracking or effect.
                    if(data.harvesterCurrentActions < data.harvesterMaxActions)
                    {
                        data.harvesterCurrentActions = data.harvesterMaxActions;

                        GameTracker.TrackHarvesterActionFillUp("fill_up");

                        if (UIDataContext.IsHarvesterHUDEnabled())
                        {
                            objectFactory.CreateParticleFX(actionData.resultFX, initPos);
                        }
                    }

                }
                else
                {
                    data.harvesterCurrentActions += actionData.resultCount;
                    // The effect is shown only for gains and only while the harvester HUD is
                    // enabled; spending actions is silent.
                    if (actionData.resultCount > 0 && UIDataContext.IsHarvesterHUDEnabled()) 
                    {
                        objectFactory.CreateParticleFX(actionData.resultFX, initPos); 
                    }
                }
			}

			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			audioService.PlayEffect(actionData.audioClipId);
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));

			return spawnedEntities;
		}

		/// <summary>
		/// Raises the harvester action cap by resultCount and shows "+N" as a boost label. The
		/// current action count is left as is.
		/// </summary>
		List<Entity> IncreaseWorkerCap(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			var data = dataProvider.GetData<PlayerData>("playerData");
			data.harvesterMaxActions += actionData.resultCount;

			UIDataContext.SetBoostHarvesterAction("+" + actionData.resultCount);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			audioService.PlayEffect(actionData.audioClipId);
            GameTracker.TrackHarvesterActionFillUp("cap_increase", actionData.resultCount);
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));

			return spawnedEntities;
		}

		/// <summary>
		/// Adds experience and recomputes the kingdom level; a level up is detected by comparing
		/// the level before and after. The reward comes from GetPlayerActionForLevel for the final
		/// level only. Example: going from level 4 to 6 in one gain runs the level-6 action and not
		/// the level-5 one. The HAVE_CP mission then gets the total experience.
		/// </summary>
		List<Entity> GainExperience(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home)
		{
			var spawnedEntities = new List<Entity>();
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			var playerData = dataProvider.GetData<PlayerData>("playerData");
			int previousLevel = dataProvider.GetPlayerLevel();
			dataProvider.GainExperience(actionData.resultCount);
			dataProvider.CalculateKingdomLevel();
			int nextLevel = dataProvider.GetPlayerLevel();

			GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "Gained experience, current experience " + playerData.experience);

			bool levelUp = previousLevel < nextLevel;
			if (levelUp)
			{
				GameTracker.TrackLevelUp();
				TutorialSystem.Notify("data_generic_level_up");
				// The level-specific tutorial event uses the UI level number, which may differ
				// from the internal level used to compare levels.
				TutorialSystem.Notify("data_level_up_" + dataProvider.GetPlayerLevelForUI());
			}

			// This branch sets the bar and the level-up dialog at once and shows the popup without
			// checking lockLevelUpPanel. The other branch delays these steps through
			// StartExperienceAnimationSequence.
			if (dataProvider.GetIsPre_1_29_0_ExperienceSystem())
			{
				UIDataContext.SetPlayerExperience(playerData.experience);
				if(levelUp)
				{
					UIDataContext.DisableAllLevelUpItems();
					UIDataContext.SetLevelUpDialogText(dataProvider.GetPlayerLevelUpDetailsForLevel(nextLevel));
					UIDataContext.SetLevelUpDialogImages(dataProvider.GetPlayerLevelUpImagePathsForLevel(nextLevel));
					GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "Player leveled up to " + nextLevel);
					spawnedEntities.AddRange(HandleAction(dataProvider.GetPlayerActionForLevel(nextLevel), cell, initPos, trigger, home));
					SceneAttachment.AttachCoroutine(WaitToShowLevelUpScreen(nextLevel));
				}
				if(actionData.resultCount > 0)
					objectFactory.ShowFloatingExperience(initPos, actionData.resultCount, -1f);
			}
			else
			{
				StartExperienceAnimationSequence(levelUp, initPos, actionData.resultCount, playerData.experience, nextLevel);
				if (levelUp)
				{
					spawnedEntities.AddRange(HandleAction(dataProvider.GetPlayerActionForLevel(nextLevel), cell, initPos, trigger, home));
				}
			}

			missionController.HandleMissionEvent(MissionType.HAVE_CP, playerData.experience, string.Empty, GameObjectType.NONE, initPos);
			
			TutorialSystem.Notify(actionData.tutorialEvent);
			persistenceManager.SavePlayerData();
			audioService.PlayEffect(actionData.audioClipId);
			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));

			return spawnedEntities;
		}

		/// <summary>
		/// Shows the floating gain, then after floatingTextTime sets the tweened experience data
		/// and level binding. On a level up, it waits another floatingTextTime before filling the
		/// dialog. Example: with floatingTextTime 1.5, the dialog data is set 3 seconds after the
		/// call. The values passed in are captured by the delayed closures.
		/// </summary>
		void StartExperienceAnimationSequence(bool levelUp, Vector3 initPos, int addedExperience, int currentExperience, int nextLevel)
		{
			var gameConfig = dataProvider.GetGameConfig();
			var floatingTextTime = gameConfig.floatingTextAnimTime;
			var levelUpAnimTime = gameConfig.levelUpAnimTime;

			if (addedExperience > 0)
				objectFactory.ShowFloatingExperience(initPos, addedExperience, floatingTextTime);
			
			MergeKingdomUtils.DelayedCall(floatingTextTime, () => {
				var data = new BindingExperienceData();
				data.levelUp = levelUp;
				data.tween = true;
				data.animationTime = levelUpAnimTime;
				data.gainedExperience = addedExperience;
				
				UIDataContext.SetPlayerExperience(currentExperience, data);
				UIDataContext.instance.SetValue("game.ui.player.experience.data", data);
				UIDataContext.instance.SetValue("game.ui.player.level", dataProvider.GetPlayerLevelForUI());
				
				if(levelUp)
				{
					MergeKingdomUtils.DelayedCall(floatingTextTime, () =>
					{
						UIDataContext.DisableAllLevelUpItems();
						UIDataContext.SetLevelUpDialogText(dataProvider.GetPlayerLevelUpDetailsForLevel(nextLevel));
						UIDataContext.SetLevelUpDialogImages(dataProvider.GetPlayerLevelUpImagePathsForLevel(nextLevel));
						GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "Player leveled up to " + nextLevel);
						if(!lockLevelUpPanel)
							SceneAttachment.AttachCoroutine(WaitToShowLevelUpScreen(nextLevel));
					});
				}
			});
		}

        /// <summary>
        /// Polls every frame until the panel service reports the "game" state, so the popup never
        /// opens over another screen. It then plays the level's audio action, run with no trigger.
        /// </summary>
        IEnumerator WaitToShowLevelUpScreen(int currentLevel)
        {
            while (draneDex.currentState.state != "game")
            {
                yield return null;
            }

            draneDex.OpenPanelView("levelup_popup", true);
			
			// Handle audio event
			HandleAction(dataProvider.GetPlayerAudioActionForLevel(currentLevel));
        }

        /// <summary>
        /// Marks the shop available with the configured starting coin amount only if it is not
        /// already enabled. The spawned list is not read, and the chain's entities are discarded.
        /// </summary>
        public void UnlockShopAction(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, List<Entity> spawned)
        {
            if (!dataProvider.IsShopEnabled())
            {
                UIDataContext.SetShopAvailable(true, dataProvider.GetGameConfig().startCoinAmount);
            }

            TutorialSystem.Notify(actionData.tutorialEvent);
            persistenceManager.SavePlayerData();
            audioService.PlayEffect(actionData.audioClipId);
            HandleAction(actionData.chainedAction, cell, initPos, trigger, home);
        }

        /// <summary>
        /// Marks crafting available only if it is not already enabled; like the shop unlock, it
        /// returns nothing, so the dispatcher adds no entities.
        /// </summary>
        public void UnlockCraftingAction(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, List<Entity> spawned)
        {
            if (!dataProvider.IsCraftingEnabled())
            {
                UIDataContext.SetCraftingAvailable(true);
            }

            TutorialSystem.Notify(actionData.tutorialEvent);
            persistenceManager.SavePlayerData();
            audioService.PlayEffect(actionData.audioClipId);
            HandleAction(actionData.chainedAction, cell, initPos, trigger, home);
        }

		/// <summary>
		/// Requires a trigger with a footprint and a first spawned entity that also has one;
		/// otherwise it returns an empty list without running the chain. Spawn passes its spawned
		/// list into its chain, so this action fits after a spawn. Each filled footprint slot maps
		/// to a board cell; dead, non-void cells are healed at once, and their occupant runs its
		/// actionOnHeal.
		/// </summary>
		List<Entity> PlayFootprintReveal(ActionData actionData, Cell cell, Vector3 initPos, Entity trigger, Entity home, List<Entity> spawned)
		{
			var spawnedEntities = new List<Entity>();
			if(!trigger.hasFootprint || spawned.Count <= 0 || !spawned[0].hasFootprint)
			{
				return spawnedEntities;
			}

			var footprint = trigger.footprint.footprint;
			for(int i = 0; i < footprint.Rows; i++)
			{
				for(int j = 0; j < footprint.Cols; j++)
				{
					// Empty footprint slots are skipped, so only the cells the object really
					// covers are revealed.
					if(footprint.IsEmpty(i, j))
						continue;

					// Get our cart coords to heal by.
					int col = MergeKingdomUtils.FootprintColToCartCoord(trigger.row, j, footprint);
					int row = MergeKingdomUtils.FootprintRowToCartCoord(trigger.col, i, footprint);
					Cell deadCell = gridController.GetCell(col, row);

					// Heal the dead land.
					if(deadCell.IsDead() && !deadCell.IsVoidCell())
					{
						var isoPos = (Vector2) isoTransform.CartToIsoCenter(deadCell.row, deadCell.column);
						objectFactory.CreateParticleFX(actionData.resultFX, (Vector3) isoPos);

						gridRenderController.HealCell(deadCell, float.MaxValue);
						gridRenderController.HealCellVisually(deadCell, float.MaxValue);
						
						// Handle our healing on top of our occupants.
						if(!deadCell.IsEmpty() && deadCell.GetOccupant().hasGameObject)
						{
							var occupantData = dataProvider.GetObject(deadCell.GetOccupant().gameObject.id);
							HandleAction(occupantData.actionOnHeal, deadCell, deadCell.GetOccupant().GetPosition(), deadCell.GetOccupant(), deadCell.GetOccupant());
						}
					}
				}
			}

			// Also invoke a sweep in our the gridview so all other cells are updated (water etc).
			// this is far from optimal...
			SceneAttachment.AttachCoroutine(gridRenderController.DoRevealFootprintAnimation(trigger, true, true));

			// The trigger is destroyed after the reveal coroutine has been attached to it.
			if (actionData.destroyTrigger && trigger != null)
			{
				objectFactory.DestroyGameEntity(trigger);
			}

			spawnedEntities.AddRange(HandleAction(actionData.chainedAction, cell, initPos, trigger, home));
			return spawnedEntities;
		}

		/// <summary>
		/// Tap-down is not consumed here.
		/// </summary>
		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		/// <summary>
		/// Sends tutorial events for floating objects and for grid objects on unlocked live cells.
		/// If the object can be tapped, it runs actionOnTap and then the next step of any tap
		/// sequence. It returns true only after running a sequence step; every other path returns
		/// false.
		/// </summary>
		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			if (tapped != null && tapped.hasGameObject)
			{
				if (tapped.hasFloating)
				{
					NotifyTutorialTapFloatingObject();
				}
				if (tapped.hasGrid && tapped.grid.cell != null && !tapped.grid.cell.IsLocked && !tapped.grid.cell.IsDead())
				{
					NotifyTutorialTapGridObject(tapped.gameObject.id);
				}
				
				var tappedData = dataProvider.GetObject(tapped.gameObject.id);
				if (tappedData.canTap)
				{
					// Offset our mouse input by the drag position.
					var position = isoTransform.ScreenToCart(touchPos);
					// The cart position is truncated to ints to address the grid cell under the
					// touch.
					var srcCell = gridController.GetCell((int) position.x, (int) position.y);

					// If we dropped out of bounds, find cell closest to bounds.
					if (srcCell == null || srcCell.IsDead() || srcCell.IsVoidCell())
					{
						srcCell = worldController.GetClosestEmptyCell((int)position.x, (int)position.y);
					}

					if(srcCell != null)
					{
						// Off loading this to its own condition due to the fact that phoenix spirit cannot be tapped
						// until there is a dead land on the board
						// As these elements are generic to the objects (Reskinable/we can add anything onto the game and by default
						// phoenix spirit pops up over there until we add blockers)
						if (tappedData.objectType.Equals(GameObjectType.PHOENIX_SPIRIT) && worldController.GetClosestDeadCell(srcCell.row, srcCell.column) == null)
						{
							objectFactory.ShowFloatingTextInWorld("No dead land!", tapped.GetPosition(), 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
						}
						else
						{
							HandleAction(tappedData.actionOnTap, srcCell, tapped.GetPosition(), tapped);

							// Additional tap action.
							if (tapped.hasTapSequenceAction && tapped.tapSequenceAction.index < tapped.tapSequenceAction.actions.Length)
							{
								string tapActionData = tapped.tapSequenceAction.actions[tapped.tapSequenceAction.index];
								tapped.tapSequenceAction.index++;

								// The index has already been incremented. With three actions, the
								// tap that runs the second one leaves the index at 2, which equals
								// length - 1, so the chest collection is tracked on the
								// second-to-last step.
								if (tapped.tapSequenceAction.index == tapped.tapSequenceAction.actions.Length - 1)
								{
									if (tappedData.objectType.Equals(GameObjectType.TIME_CHEST))
									{
										GameTracker.TrackChest("timed_bundle", "collect", tappedData.id, "null");
									}
									else if (tappedData.objectType.Equals(GameObjectType.CHEST))
									{
										GameTracker.TrackChest("premium", "collect", tappedData.id, "null");
									}
								}

								HandleAction(tapActionData, srcCell, tapped.GetPosition(), tapped);
								return true;
							}
						}
					}
					else
					{
						objectFactory.ShowFloatingTextInWorld("No Space!", tapped.GetPosition(), 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
					}
				}
			}
			return false;
		}

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			return false;
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
			return false;
		}

		/// <summary>
		/// Drops use the same cell lookup as taps, falling back to the nearest empty cell, and run
		/// actionOnDragEnd. It always returns false, so the drop is never reported as consumed.
		/// </summary>
		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasGameObject)
			{
				var dragObjectData = dataProvider.GetObject(dragged.gameObject.id);
				if (dragObjectData.canDrag)
				{
					// Offset our mouse input by the drag position.
					var position = isoTransform.ScreenToCart(touchPos);
					var srcCell = gridController.GetCell((int) position.x, (int) position.y);

					// If we dropped out of bounds, find cell closest to bounds.
					if (srcCell == null || srcCell.IsDead() || srcCell.IsVoidCell())
					{
						srcCell = worldController.GetClosestEmptyCell((int)position.x, (int)position.y);
					}

					if(srcCell != null)
					{
						HandleAction(dragObjectData.actionOnDragEnd, srcCell, dragged.GetPosition(), dragged);
					}
					else
					{

						objectFactory.ShowFloatingTextInWorld("No Space!", dragged.GetPosition(), 2f, Color.white, 65, 100, LeanTweenType.easeInCubic, "floatingText");
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sends the generic tap event and then an id-specific "tap_" event, so tutorials can wait
		/// for any tap or for one object.
		/// </summary>
		void NotifyTutorialTapGridObject(string id)
		{
			TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			TutorialSystem.Notify(tutorialEvents.tapGridObject);
			TutorialSystem.Notify("tap_" + id);
		}

		void NotifyTutorialTapFloatingObject()
		{
			TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			TutorialSystem.Notify(tutorialEvents.tapFloatingObject);
		}
	}
}

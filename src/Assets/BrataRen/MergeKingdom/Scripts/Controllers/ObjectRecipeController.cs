/*
 * Runs the recipe holders, which are entities with a recipe component. Ingredients are dropped or
 * collected into a holder. A complete recipe spends gold and starts a timed cooldown, and a tap
 * after the cooldown upgrades the holder. As an Entitas system, Initialize subscribes to heal and
 * grid-position events and refreshes every holder's state. Execute then runs the context timeout,
 * the cooldown countdowns and the speed-up panel each frame. Tap and drag handlers select holders
 * and show drop hints, and the single `selected` field is the state shared by nearly every show,
 * hide, complete and upgrade method.
 */
using Entitas;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
	/// <summary>
	/// Every input handler except EndDrag returns false; EndDrag returns whether the dragged
	/// ingredient was consumed by a recipe holder.
	/// </summary>
	public class ObjectRecipeController : IInitializeSystem, IExecuteSystem, TapHandler, DragHandler, DoubleTapHandler, ITearDownSystem, ICleanupSystem
	{
		/// <summary>
		/// One cooldown effect per recipe holder, created on first use by SetCooldownFXEnabled and
		/// afterwards only toggled; CleanUpParticleSystems deactivates the effects and empties the
		/// map.
		/// </summary>
		private Dictionary<Entity, GameObject> cooldownParticleFX = new Dictionary<Entity, GameObject>();

		/// <summary>
		/// One upgrade-ready effect per recipe holder, managed the same way as the cooldown effects
		/// by SetCompleteFXEnabled.
		/// </summary>
		private Dictionary<Entity, GameObject> completeParticleFX = new Dictionary<Entity, GameObject>();

		private DataProvider dataProvider;

		private IsoTransform isoTransform;

		private ObjectFactory objectFactory;

		private ActionController actionController;

		private ContextUIController contextUIController;

		private WorldController worldController;

		private CameraContainerController cameraContainerController;

		private GridController gridController;

		/// <summary>
		/// Holder whose context UI is open; set by SelectRecipeHolder or a successful drop, and
		/// reset to null only by HideRecipeContextForSelected.
		/// </summary>
		private Entity selected;

		/// <summary>
		/// Last cell under the pointer during a drag, so hints are reassigned only when the pointer
		/// enters a different cell; StartDrag resets it so the first Drag always updates.
		/// </summary>
		private Cell lastDragCell;

		private GameConfig gameConfig;

		private TutorialEvents tutorialEvents;

		private PersistenceManager persistenceManager;

		private DraneDex draneDex;

		/// <summary>
		/// Seconds left before the open recipe context hides itself; refilled from
		/// gameConfig.contextRecipeTimeout whenever the context is populated or a collect button is
		/// pressed.
		/// </summary>
		private float recipeContextTimeout;

		/// <summary>
		/// Set when showing a context centred the camera, so hiding knows to restore the zoom
		/// stored in currentCameraZoom.
		/// </summary>
		private bool isCameraZoomedIn;

		private float currentCameraZoom;

		/// <summary>
		/// While true, taps do not select, drags show no hints, HideRecipeContextForSelected does
		/// nothing, the timeout is frozen and the selected holder's unselected UI is not refreshed.
		/// </summary>
		public bool lockRecipeContext;

		/// <summary>
		/// Only stores collaborators; the services from ServiceLocator are resolved in Initialize,
		/// so no other method may run before Initialize.
		/// </summary>
		public ObjectRecipeController(ActionController actionController, ContextUIController contextUIController, CameraContainerController cameraContainerController, WorldController worldController, GridController gridController, PersistenceManager persistenceManager)
		{
			this.actionController = actionController;
			this.contextUIController = contextUIController;
			this.worldController = worldController;
			this.cameraContainerController = cameraContainerController;
			this.persistenceManager = persistenceManager;
			this.gridController = gridController;
		}

		~ObjectRecipeController()
		{
			// Removing a handler that is not subscribed is a no-op for C# events, so running both
			// this and TearDown does no harm.
			HealController.OnHealEntity -= OnRecipeHolderEventTriggered;
			GridController.OnPositionGridEntity -= OnRecipeHolderEventTriggered;
		}

		public void Cleanup()
		{
		}

		public void TearDown()
		{
			HealController.OnHealEntity -= OnRecipeHolderEventTriggered;
			GridController.OnPositionGridEntity -= OnRecipeHolderEventTriggered;
			// Effects are deactivated, not destroyed, then the maps are cleared, so a later
			// SetCooldownFXEnabled creates fresh effects.
			CleanUpParticleSystems();
		}

		private void CleanUpParticleSystems()
		{
			foreach (KeyValuePair<Entity, GameObject> cooldownFX in cooldownParticleFX)
			{
				cooldownFX.Value.SetActive(false);
			}
			foreach (KeyValuePair<Entity, GameObject> completeFX in completeParticleFX)
			{
				completeFX.Value.SetActive(false);
			}
			cooldownParticleFX.Clear();
			completeParticleFX.Clear();
		}

		public void Initialize()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			// gameConfig and tutorialEvents come from dataProvider, so it must be resolved before
			// these lines.
			gameConfig = dataProvider.GetGameConfig();
			tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			HealController.OnHealEntity += OnRecipeHolderEventTriggered;
			GridController.OnPositionGridEntity += OnRecipeHolderEventTriggered;
			// Runs after the subscriptions so every holder starts with a computed state and its
			// unselected context UI.
			UpdateAllRecipeHoldersState(true);
		}

		/// <summary>
		/// The entity argument is ignored: healing or moving any object can change whether a
		/// holder's footprint is healed, so every holder is re-evaluated.
		/// </summary>
		private void OnRecipeHolderEventTriggered(Entity entity)
		{
			UpdateAllRecipeHoldersState(true);
		}

		/// <summary>
		/// Timeout first, because it may hide and clear selected before the cooldown panel for
		/// selected is refreshed in the same frame.
		/// </summary>
		public void Execute()
		{
			UpdateRecipeContextTimeoutForSelected();
			UpdateRecipeHoldersInCooldown();
			UpdateCooldownContextForSelected();
		}

		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			if (!lockRecipeContext)
			{
				// Tapping nothing, or any entity without a recipe, goes through SelectRecipeHolder
				// to its hide branch, closing the open context.
				SelectRecipeHolder(tapped);
			}
			return false;
		}

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			HideRecipeContextForSelected();
			lastDragCell = null;
			return false;
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
			// Cartesian coordinates are truncated to int cell indices, e.g. (3.7, 2.2) selects
			// cell (3, 2).
			Vector2 cartPos = isoTransform.ScreenToCart(touchPos);
			Cell cell = worldController.GetCell((int)cartPos.x, (int)cartPos.y);
			if (cell != lastDragCell && !lockRecipeContext)
			{
				lastDragCell = cell;
				// The occupant must be a different entity from the dragged one, so dragging a
				// holder over its own cell never shows itself as a drop target.
				if (dragged != null && lastDragCell != null && !lastDragCell.IsDead() && !lastDragCell.IsEmpty() && lastDragCell.GetOccupant().hasRecipe && lastDragCell.GetOccupant() != dragged)
				{
					ShowReadyToDropContextForIngredient(dragged, lastDragCell.GetOccupant());
				}
				else
				{
					ShowDropRecipeContextForIngredient(dragged);
				}
			}
			return false;
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			// Hints are hidden before the drop so the target's hint is not left over once its
			// recipe context opens.
			HideDropRecipeContextForIngredient(dragged);
			bool dropped = TryDropIngredientOnRecipeHolder(touchPos, dragged);
			// Passing false after a drop skips UpdateRecipeHolderUnselectContextUI, which would
			// otherwise assign the unselected UI to every holder, including the one whose recipe
			// context was just shown.
			UpdateAllRecipeHoldersState(!dropped);
			return dropped;
		}

		public bool DoubleTap(Vector2 touchPos, Entity doubleTapped)
		{
			HideRecipeContextForSelected();
			return false;
		}

		/// <summary>
		/// Counts down every holder in COOLDOWN by frame time. Strictly below zero is required: a
		/// cooldown of exactly 0 moves to READY_TO_UPGRADE on the next frame, e.g. 0 − 0.016 =
		/// −0.016. The upgrade-ready effect then replaces the cooldown effect.
		/// </summary>
		private void UpdateRecipeHoldersInCooldown()
		{
			Entity[] recipeHolders = Pools.sharedInstance.game.GetEntities(GameMatcher.Recipe);
			foreach (Entity recipeHolder in recipeHolders)
			{
				if (recipeHolder.recipe.currentState.Equals(RecipeState.COOLDOWN))
				{
					recipeHolder.recipe.cooldown -= Time.deltaTime;
					if (recipeHolder.recipe.cooldown < 0f)
					{
						recipeHolder.recipe.currentState = RecipeState.READY_TO_UPGRADE;
						SetCooldownFXEnabled(recipeHolder, false);
						SetCompleteFXEnabled(recipeHolder, true);
						TutorialSystem.Notify(tutorialEvents.recipeUpgradeReady);
						UpdateRecipeHolderState(recipeHolder, true);
					}
					else
					{
						// While the countdown runs, only the remaining-time text of an existing
						// fill-bar context is updated.
						IconFillBarContextUI contextUI = contextUIController.GetContextUI<IconFillBarContextUI>(recipeHolder.transform);
						if (contextUI != null)
						{
							contextUI.SetTextForSelectedIcon(MergeKingdomUtils.GetFormattedTime(recipeHolder.recipe.cooldown));
						}
					}
				}
			}
		}

		private void SelectRecipeHolder(Entity tapped)
		{
			// Tapping the holder that is already selected fails `selected != tapped` and lands in
			// the hide branch, so a second tap closes the context.
			if (tapped != null && tapped.hasGameObject && selected != tapped && tapped.hasRecipe)
			{
				HideRecipeContextForSelected();
				selected = tapped;
				// A ready holder is upgraded straight from the tap, without showing its context.
				if (tapped.recipe.currentState.Equals(RecipeState.READY_TO_UPGRADE))
				{
					SetCompleteFXEnabled(selected, false);
					objectFactory.CreateParticleFX("keepUpdate", selected.GetPosition());
					UpgradeRecipeForSelected();
				}
				else if (!tapped.recipe.currentState.Equals(RecipeState.COOLDOWN))
				{
					ShowRecipeContextForSelected(true);
				}
				else if (tapped.recipe.currentState.Equals(RecipeState.COOLDOWN) && dataProvider.CanSpeedUpRecipeHolder(tapped.gameObject.id))
				{
					ShowCooldownSpeedUpForSelected(true);
				}
				else
				{
					// selected was already set to tapped above, so this hides the newly selected
					// holder and clears the selection again.
					HideRecipeContextForSelected();
				}
			}
			else
			{
				HideRecipeContextForSelected();
			}
		}

		private bool TryDropIngredientOnRecipeHolder(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasGameObject)
			{
				Vector2 cartPos = isoTransform.ScreenToCart(touchPos);
				Cell cell = worldController.GetCell((int)cartPos.x, (int)cartPos.y);
				// The drop is accepted only onto a live, occupied cell whose occupant is a recipe
				// holder. Its whole footprint must be healed, and its recipe must list the dragged
				// object's id.
				if (cell != null && !cell.IsDead() && !cell.IsEmpty() && cell.GetOccupant().hasGameObject && cell.GetOccupant().hasRecipe && gridController.AreAllCellsInFootprintHealed(cell) && dataProvider.DoesRecipeContainIngredient(cell.GetOccupant().gameObject.id, dragged.gameObject.id))
				{
					selected = cell.GetOccupant();
					int recipeIngredientAmount = dataProvider.GetRecipeIngredientAmount(selected.gameObject.id, dragged.gameObject.id);
					// An ingredient already at its required amount is refused and the drag returns
					// false.
					if (!selected.recipe.HasIngredientAmount(dragged.gameObject.id, recipeIngredientAmount))
					{
						// Order matters: the ingredient is recorded and shown first, and
						// ShowCollectFXOnButton needs the context opened just before it. The
						// dragged entity is destroyed last because its id is still read until
						// then.
						selected.recipe.AddIngredient(dragged.gameObject.id);
						objectFactory.CreateParticleFX(dataProvider.GetRecipeData(selected.gameObject.id).recipeUpdateFX, selected.GetPosition());
						worldController.RemoveEntity(dragged);
						ShowRecipeContextForSelected(false);
						ShowCollectFXOnButton(dragged.gameObject.id);
						TryCompleteBeforeUpgradeForSelected();
						objectFactory.DestroyGameEntity(dragged, false);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// READY_TO_UPGRADE counts as complete outright. Otherwise the cost must be affordable and
		/// every ingredient must be at its amount; the ingredient and amount lists are paired by
		/// index. A cost of 0 or less is always affordable. Cost 50 with the shop enabled and 40
		/// soft currency yields false.
		/// </summary>
		private bool HasCompleteRecipeForSelected()
		{
			if (selected != null && selected.hasGameObject && selected.hasRecipe)
			{
				if (selected.recipe.currentState.Equals(RecipeState.READY_TO_UPGRADE))
				{
					return true;
				}
				int recipeCost = dataProvider.GetRecipeCost(selected.gameObject.id);
				bool canAfford = recipeCost <= 0 || (dataProvider.IsShopEnabled() && dataProvider.GetSoftCurrency() >= recipeCost);
				if (!canAfford)
				{
					return false;
				}
				List<string> recipeIngredients = dataProvider.GetRecipeIngredients(selected.gameObject.id);
				List<int> recipeIngredientsAmount = dataProvider.GetRecipeIngredientsAmount(selected.gameObject.id);
				for (int i = 0; i < recipeIngredients.Count; i++)
				{
					string ingredientId = recipeIngredients[i];
					int amount = recipeIngredientsAmount[i];
					if (!selected.recipe.HasIngredientAmount(ingredientId, amount))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		private void TryCompleteBeforeUpgradeForSelected()
		{
			// Recipes that need confirmation are completed only through the callback registered on
			// the recipe context in ShowRecipeContextForSelected.
			if (!dataProvider.RecipeRequiresConfirmationToComplete(selected.gameObject.id))
			{
				CompleteBeforeUpgradeForSelected();
			}
		}

		private void CompleteBeforeUpgradeForSelected()
		{
			// HasCompleteRecipeForSelected already rejects unaffordable recipes unless the state
			// is READY_TO_UPGRADE, so the shop branch below is reached only for such a holder.
			if (selected != null && !selected.recipe.currentState.Equals(RecipeState.COOLDOWN) && HasCompleteRecipeForSelected())
			{
				int recipeCost = dataProvider.GetRecipeCost(selected.gameObject.id);
				bool canAfford = recipeCost <= 0 || (dataProvider.IsShopEnabled() && dataProvider.GetSoftCurrency() >= recipeCost);
				if (canAfford)
				{
					// Gold is spent and tracked before the state changes to COOLDOWN, which from
					// then on is counted down in UpdateRecipeHoldersInCooldown.
					dataProvider.SpendGold(recipeCost);
					EconomyTracker.TrackSpend("gold", "upgrade", recipeCost, selected.gameObject.type.ToString(), selected.gameObject.id, selected.gameObject.level);
					selected.recipe.currentState = RecipeState.COOLDOWN;
					SetCooldownFXEnabled(selected, true);
					TutorialSystem.Notify(tutorialEvents.completeRecipe);
					HideRecipeContextForSelected();
				}
				else
				{
					HideRecipeContextForSelected();
					draneDex.ChangeState("currency_shop_popup");
					ShopCurrencyPanelController.SlideToFirstType(StoreItemType.CoinPack);
					EconomyTracker.TrackStoreFunnel("storeOpen", "null", "keep_recipe");
				}
			}
		}

		private void UpgradeRecipeForSelected()
		{
			if (selected != null && HasCompleteRecipeForSelected())
			{
				// The server save for KEEP objects happens before the reward and completion action
				// run.
				if (selected.gameObject.type == GameObjectType.KEEP)
				{
					persistenceManager.SaveServerPlayerData();
				}
				ObjectRecipeDataVO recipeData = dataProvider.GetRecipeData(selected.gameObject.id);
				RewardUpgradeXp(recipeData);
				string recipeOnCompleteAction = dataProvider.GetRecipeOnCompleteAction(selected.gameObject.id);
				// The holder's completion action gets its grid cell, position and the holder
				// itself as both entity arguments.
				actionController.HandleAction(recipeOnCompleteAction, selected.grid.cell, selected.GetPosition(), selected, selected);
				GameTracker.TrackRecipeCompletion(recipeData.id, recipeData.xpOnUpgrade);
				TutorialSystem.Notify(tutorialEvents.upgradeRecipe);
				HideRecipeContextForSelected();
			}
		}

		private void RewardUpgradeXp(ObjectRecipeDataVO recipeDataVo)
		{
			// Experience is granted only when the recipe data gives a positive xpOnUpgrade,
			// through a built EXPERIENCE action that does not destroy its trigger.
			if (selected != null && recipeDataVo.xpOnUpgrade > 0)
			{
				ActionData actionData = new ActionData();
				actionData.id = "keep_build_reward";
				actionData.resultCount = recipeDataVo.xpOnUpgrade;
				actionData.type = ActionType.EXPERIENCE;
				actionData.destroyTrigger = false;
				actionController.HandleAction(actionData, selected);
			}
		}

		private bool AreThereIngredientsToCollect(string ingredientId)
		{
			List<Entity> ingredientEntities = worldController.GetEntitiesInSceneFast(ingredientId);
			// A null lookup result counts as no instances in the scene.
			return ingredientEntities != null && ingredientEntities.Count > 0;
		}

		private void UpdateAllRecipeHoldersState(bool updateUnselectContext = true)
		{
			// Recipe holder states are only recomputed when the active system set is "camp";
			// anywhere else this is a no-op.
			if (SystemsAdapter.currentId != "camp")
			{
				return;
			}
			Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Recipe);
			Entity[] recipeHolders = entities;
			foreach (Entity entity in recipeHolders)
			{
				UpdateRecipeHolderState(entity, updateUnselectContext);
			}
		}

		private void UpdateRecipeHolderState(Entity entity, bool updateUnselectContext = true)
		{
			// Holders whose footprint is not fully healed keep their state and get no UI refresh.
			if (entity.hasRecipe && worldController.AreAllCellsInEntityFootprintHealed(entity))
			{
				List<string> recipeIngredients = dataProvider.GetRecipeIngredients(entity.gameObject.id);
				List<int> recipeIngredientsAmount = dataProvider.GetRecipeIngredientsAmount(entity.gameObject.id);
				int currentAmount = 0;
				int totalAmount = 0;
				bool canCollectIngredient = false;
				// Sums are taken over all ingredients. Say A needs 3 and has 1, and B needs 2 and
				// has 2: that gives 3 of 5. canCollectIngredient looks only at A, since B is full,
				// and is true if any A exists in the scene.
				for (int i = 0; i < recipeIngredients.Count; i++)
				{
					currentAmount += entity.recipe.IngredientAmount(recipeIngredients[i]);
					totalAmount += recipeIngredientsAmount[i];
					if (!canCollectIngredient && AreThereIngredientsToCollect(recipeIngredients[i]) && !entity.recipe.HasIngredientAmount(recipeIngredients[i], recipeIngredientsAmount[i]))
					{
						canCollectIngredient = true;
					}
				}
				bool isInCooldown = entity.recipe.currentState.Equals(RecipeState.COOLDOWN);
				bool isReadyToUpgrade = entity.recipe.currentState.Equals(RecipeState.READY_TO_UPGRADE);
				bool hasAllIngredients = currentAmount >= totalAmount;
				// These three checks are mutually exclusive, and COOLDOWN and READY_TO_UPGRADE are
				// never changed here. A short holder becomes ACTIVE if a missing ingredient can be
				// collected, DEACTIVE if not, and COMPLETE once the sums match.
				if (!isReadyToUpgrade && !isInCooldown && !hasAllIngredients && canCollectIngredient)
				{
					entity.recipe.currentState = RecipeState.ACTIVE;
				}
				if (!isReadyToUpgrade && !isInCooldown && !hasAllIngredients && !canCollectIngredient)
				{
					entity.recipe.currentState = RecipeState.DEACTIVE;
				}
				if (!isReadyToUpgrade && !isInCooldown && hasAllIngredients)
				{
					entity.recipe.currentState = RecipeState.COMPLETE;
				}
				// While the context is locked, the selected holder keeps its recipe context
				// instead of the unselected button UI.
				if (!lockRecipeContext || entity != selected)
				{
					if (updateUnselectContext)
					{
						UpdateRecipeHolderUnselectContextUI(entity, currentAmount, totalAmount);
					}
				}
			}
		}

		private void SetCooldownFXEnabled(Entity entity, bool enabled)
		{
			// The effect is placed at the entity's position when first created and is not moved
			// afterwards.
			if (!cooldownParticleFX.ContainsKey(entity))
			{
				GameObject gameObject = objectFactory.CreateParticleFX("keepUnderConstructionFX", entity.GetPosition());
				cooldownParticleFX.Add(entity, gameObject);
			}
			cooldownParticleFX[entity].SetActive(enabled);
		}

		private void SetCompleteFXEnabled(Entity entity, bool enabled)
		{
			if (!completeParticleFX.ContainsKey(entity))
			{
				GameObject gameObject = objectFactory.CreateParticleFX("keepUpgradeReadyFX", entity.GetPosition());
				completeParticleFX.Add(entity, gameObject);
			}
			completeParticleFX[entity].SetActive(enabled);
		}

		private void UpdateRecipeContextTimeoutForSelected()
		{
			// The countdown runs only while positive; once it falls below zero the context hides,
			// selected becomes null and counting stops.
			if (!lockRecipeContext && selected != null && recipeContextTimeout > 0f)
			{
				recipeContextTimeout -= Time.deltaTime;
				if (recipeContextTimeout < 0f)
				{
					HideRecipeContextForSelected();
				}
			}
		}

		private void ShowReadyToDropContextForIngredient(Entity dragged, Entity drop)
		{
			if (dragged != null && dragged.hasGameObject)
			{
				// readyToDrop is shown only if the target's type accepts this ingredient, still
				// needs more of it, and has a healed footprint.
				List<string> allRecipeHoldersIdWithIngredient = dataProvider.GetAllRecipeHoldersIdWithIngredient(dragged.gameObject.id);
				int recipeIngredientAmount = dataProvider.GetRecipeIngredientAmount(drop.gameObject.id, dragged.gameObject.id);
				bool isHealed = drop.hasGrid && drop.grid.cell != null && gridController.AreAllCellsInFootprintHealed(drop.grid.cell);
				if (allRecipeHoldersIdWithIngredient.Contains(drop.gameObject.id) && !drop.recipe.HasIngredientAmount(dragged.gameObject.id, recipeIngredientAmount) && isHealed)
				{
					contextUIController.AssignContextUI("readyToDrop", drop.transform);
				}
			}
		}

		private void ShowDropRecipeContextForIngredient(Entity dragged)
		{
			if (dragged != null && dragged.hasGameObject)
			{
				// Every scene instance of every holder type that accepts the dragged ingredient
				// gets a dropToRecipe hint, unless it is already full or its footprint is not
				// healed.
				List<string> allRecipeHoldersIdWithIngredient = dataProvider.GetAllRecipeHoldersIdWithIngredient(dragged.gameObject.id);
				foreach (string recipeHolderId in allRecipeHoldersIdWithIngredient)
				{
					List<Entity> recipeHolders = worldController.GetEntitiesInSceneFast(recipeHolderId);
					foreach (Entity recipeHolder in recipeHolders)
					{
						int recipeIngredientAmount = dataProvider.GetRecipeIngredientAmount(recipeHolder.gameObject.id, dragged.gameObject.id);
						bool isHealed = recipeHolder.hasGrid && recipeHolder.grid.cell != null && gridController.AreAllCellsInFootprintHealed(recipeHolder.grid.cell);
						if (!recipeHolder.recipe.HasIngredientAmount(dragged.gameObject.id, recipeIngredientAmount) && isHealed)
						{
							contextUIController.AssignContextUI("dropToRecipe", recipeHolder.transform);
						}
					}
				}
			}
		}

		private void HideDropRecipeContextForIngredient(Entity dragged)
		{
			if (dragged != null && dragged.hasGameObject)
			{
				List<string> allRecipeHoldersIdWithIngredient = dataProvider.GetAllRecipeHoldersIdWithIngredient(dragged.gameObject.id);
				foreach (string recipeHolderId in allRecipeHoldersIdWithIngredient)
				{
					List<Entity> recipeHolders = worldController.GetEntitiesInSceneFast(recipeHolderId);
					foreach (Entity recipeHolder in recipeHolders)
					{
						// The selected holder is skipped so its open recipe context survives the
						// end of a drag.
						if (recipeHolder != selected)
						{
							contextUIController.DisableContextUI(recipeHolder.transform);
						}
					}
				}
			}
		}

		private void HideRecipeContextForSelected()
		{
			// Does nothing while locked or when nothing is selected, so it is safe to call
			// repeatedly.
			if (!lockRecipeContext && selected != null)
			{
				RecipeContextUI contextUI = contextUIController.GetContextUI<RecipeContextUI>(selected.transform);
				if (contextUI != null)
				{
					ListComponentBinding listBinding = contextUI.GetComponentInChildren<ListComponentBinding>();
					if (listBinding != null)
					{
						// Unsubscribed before selected is cleared, because SetupCollectButtons
						// reads selected.transform and would fail on null.
						listBinding.OnListItemsCreatedEvent -= SetupCollectButtons;
					}
				}
				contextUIController.DisableContextUI(selected.transform);
				// Refreshes the holder's state and unselected UI while it is still known, before
				// the reference is dropped.
				UpdateRecipeHolderState(selected);
				selected = null;
				if (isCameraZoomedIn)
				{
					CameraController activeController = cameraContainerController.activeController;
					// Zooms back to the size stored when the camera centred, over 0.5 seconds.
					activeController.LerpZoom(currentCameraZoom, 0.5f);
					currentCameraZoom = Camera.main.orthographicSize;
					isCameraZoomedIn = false;
				}
			}
		}

		private void ShowRecipeContextForSelected(bool centerCamera = false)
		{
			if (selected != null && dataProvider.ShowContextUIForSelectedRecipeHolder(selected.gameObject.id))
			{
				// Any existing context on the holder is disabled before the recipe context is
				// assigned.
				contextUIController.DisableContextUI(selected.transform);
				RecipeContextUI recipeContextUI = contextUIController.AssignContextUI<RecipeContextUI>("recipeContent", selected.transform);
				recipeContextUI.AddCallbackToComplete(CompleteBeforeUpgradeForSelected);
				// Subscribed before PopulateSelectedRecipeContext runs, so buttons get wired
				// whenever the list creates its items.
				recipeContextUI.GetComponentInChildren<ListComponentBinding>().OnListItemsCreatedEvent += SetupCollectButtons;
				PopulateSelectedRecipeContext();
				PlayOnSelectAudio();
				if (centerCamera)
				{
					CameraController activeController = cameraContainerController.activeController;
					ObjectViewController component = selected.viewObject.GetComponent<ObjectViewController>();
					activeController.LookAtPosition = ((component != null) ? component.ContextAnchor.position : selected.GetPosition());
					// The current zoom is stored before zooming to the default, so
					// HideRecipeContextForSelected can return to it.
					currentCameraZoom = Camera.main.orthographicSize;
					activeController.LerpZoom(gameConfig.defaultCameraZoom, 0.5f);
					isCameraZoomedIn = true;
				}
				TutorialSystem.Notify(tutorialEvents.selectRecipeHolder);
			}
		}

		private void PopulateSelectedRecipeContext()
		{
			if (selected != null)
			{
				List<string> recipeIngredients = dataProvider.GetRecipeIngredients(selected.gameObject.id);
				List<int> recipeIngredientsAmount = dataProvider.GetRecipeIngredientsAmount(selected.gameObject.id);
				int currentAmount = 0;
				int totalAmount = 0;
				// Each ingredient index i gets its own set of data-context keys under
				// "game.ui.context.recipe_item.i". Its progress is held over required: 2 of 5
				// gives "2/5" and a fill of 0.4.
				for (int i = 0; i < recipeIngredients.Count; i++)
				{
					string ingredientId = recipeIngredients[i];
					int requiredAmount = recipeIngredientsAmount[i];
					string imageKey = "game.ui.context.recipe_item." + i + ".image";
					string amountKey = "game.ui.context.recipe_item." + i + ".amount";
					string completeKey = "game.ui.context.recipe_item." + i + ".complete";
					string enableKey = "game.ui.context.recipe_item." + i + ".enable";
					string disableKey = "game.ui.context.recipe_item." + i + ".disable";
					string progressKey = "game.ui.context.recipe_item." + i + ".progress";
					string ingredientKey = "game.ui.context.recipe_item." + i + ".ingredient";
					ObjectDataVO ingredientData = dataProvider.GetObject(ingredientId);
					UIDataContext.SetRecipeIngredient(imageKey, amountKey, completeKey, enableKey, disableKey, progressKey, ingredientKey, ingredientData.imagePath, $"{selected.recipe.IngredientAmount(ingredientId)}/{requiredAmount}", (float)selected.recipe.IngredientAmount(ingredientId) / (float)dataProvider.GetRecipeIngredientAmount(selected.gameObject.id, ingredientId), selected.recipe.HasIngredientAmount(ingredientId, requiredAmount), AreThereIngredientsToCollect(ingredientId), ingredientData);
					currentAmount += selected.recipe.IngredientAmount(ingredientId);
					totalAmount += requiredAmount;
				}
				// The item list key is built from the ingredient count, so the bound list shows
				// one entry per ingredient.
				string recipeItemList = UIDataContext.BuildCommaSeparatedList("game.ui.context.recipe_item", recipeIngredients.Count);
				UIDataContext.instance.SetValue("game.ui.context.recipe", recipeItemList, false);
				ObjectDataVO recipeHolderData = dataProvider.GetObject(selected.gameObject.id);
				UIDataContext.SetRecipeContextUI(recipeHolderData.displayName, recipeHolderData.level, HasCompleteRecipeForSelected(), dataProvider.GetRecipeCost(selected.gameObject.id), MergeKingdomUtils.GetFormattedTime(selected.recipe.cooldown));
				// Refreshing the context also restarts its auto-hide timeout.
				recipeContextTimeout = gameConfig.contextRecipeTimeout;
			}
		}

		private void PlayOnSelectAudio()
		{
			// Reads selected without a null check, so callers must set selected first.
			string recipeOnSelectAudioAction = dataProvider.GetRecipeOnSelectAudioAction(selected.gameObject.id);
			actionController.HandleAction(recipeOnSelectAudioAction, (Entity)null, (Entity)null);
		}

		private void UpdateRecipeHolderUnselectContextUI(Entity recipe, int currentAmount, int totalAmount)
		{
			// Holders not on a live grid cell get no unselected UI.
			if (!recipe.hasGrid || recipe.grid.cell == null || recipe.grid.cell.IsDead())
			{
				return;
			}
			string recipeUnselectUIContext = dataProvider.GetRecipeUnselectUIContext(recipe.gameObject.id);
			ButtonIconFillBarContextUI buttonIconFillBarContextUI = contextUIController.AssignContextUI<ButtonIconFillBarContextUI>(recipeUnselectUIContext, recipe.transform);
			if (buttonIconFillBarContextUI == null)
			{
				return;
			}
			string iconName = string.Empty;
			if (recipe.recipe.currentState.Equals(RecipeState.COOLDOWN))
			{
				iconName = "cooldown";
				float recipeCompletionCooldown = dataProvider.GetRecipeCompletionCooldown(recipe.gameObject.id);
				// In cooldown, the fill animates from the remaining cooldown toward 0, scaled by
				// the recipe's full completion cooldown.
				buttonIconFillBarContextUI.AnimateFill(recipe.recipe.cooldown, 0f, recipeCompletionCooldown, recipe.recipe.cooldown, true);
			}
			else
			{
				if (recipe.recipe.currentState.Equals(RecipeState.ACTIVE))
				{
					iconName = "available";
				}
				else if (recipe.recipe.currentState.Equals(RecipeState.DEACTIVE))
				{
					iconName = "unavailable";
				}
				else if (recipe.recipe.currentState.Equals(RecipeState.COMPLETE))
				{
					iconName = "complete";
				}
				else if (recipe.recipe.currentState.Equals(RecipeState.READY_TO_UPGRADE))
				{
					iconName = "readyToUpgrade";
				}
				// Outside cooldown, the bar shows the summed ingredient progress from
				// UpdateRecipeHolderState, e.g. 3 of 5.
				buttonIconFillBarContextUI.SetFill(currentAmount, totalAmount);
			}
			buttonIconFillBarContextUI.EnableIcon(iconName);
			// Pressing the unselected UI selects the holder just as a tap would.
			buttonIconFillBarContextUI.AddCallback(delegate
			{
				SelectRecipeHolder(recipe);
			}, true);
		}

		private void SetupCollectButtons()
		{
			RecipeContextUI contextUI = contextUIController.GetContextUI<RecipeContextUI>(selected.transform);
			if (contextUI == null)
			{
				return;
			}
			// Buttons are matched to ingredients by index, in the order the data provider lists
			// them.
			Button[] buttons = contextUI.ingredientListBinding.transform.GetComponentsInChildren<Button>(true);
			List<string> recipeIngredients = dataProvider.GetRecipeIngredients(selected.gameObject.id);
			for (int i = 0; i < buttons.Length; i++)
			{
				string ingredient = recipeIngredients[i];
				// Listeners are cleared first so a rebuilt list does not stack several collect
				// actions on one button.
				buttons[i].onClick.RemoveAllListeners();
				buttons[i].onClick.AddListener(delegate
				{
					CollectAction(ingredient);
				});
			}
		}

		private void CollectAction(string ingredientId)
		{
			// Collects the first scene instance of the ingredient into the selected holder, if one
			// exists and the holder still needs it.
			List<Entity> ingredientEntities = worldController.GetEntitiesInSceneFast(ingredientId);
			int recipeIngredientAmount = dataProvider.GetRecipeIngredientAmount(selected.gameObject.id, ingredientId);
			if (ingredientEntities.Count > 0 && !selected.recipe.HasIngredientAmount(ingredientId, recipeIngredientAmount))
			{
				IEnumerator routine = AnimateIngredientCollection(selected, ingredientEntities[0], selected.GetPosition(), 0.3f);
				SceneAttachment.AttachCoroutine(routine);
				// The ingredient is recorded at once, while the coroutine above only animates the
				// object and destroys it after the flight.
				selected.recipe.AddIngredient(ingredientEntities[0].gameObject.id);
				if (ingredientEntities[0].hasGrid)
				{
					worldController.RemoveEntity(ingredientEntities[0]);
					if (ingredientEntities[0].grid.cell != null)
					{
						// The grid cell is unlocked after the entity is removed from the world, so
						// the space can be used again.
						ingredientEntities[0].grid.cell.IsLocked = false;
					}
				}
				objectFactory.CreateParticleFX(dataProvider.GetRecipeData(selected.gameObject.id).recipeUpdateFX, selected.GetPosition());
				PopulateSelectedRecipeContext();
				ShowCollectFXOnButton(ingredientId);
				TryCompleteBeforeUpgradeForSelected();
			}
			// Refilled even when nothing was collected, so any collect press keeps the context
			// open.
			recipeContextTimeout = gameConfig.contextRecipeTimeout;
		}

		private IEnumerator AnimateIngredientCollection(Entity collector, Entity entity, Vector3 collectPosition, float duration)
		{
			// Moves the view over the duration with a quadratic ease, then destroys the entity
			// once the same time has passed.
			if (collector.hasRecipe)
			{
				if (entity.hasView)
				{
					entity.MoveToPosition(collectPosition, duration, Easing.Functions.QuadraticEaseInOut, null);
				}
				yield return new WaitForSeconds(duration);
				objectFactory.DestroyGameEntity(entity, false);
			}
		}

		private void ShowCollectFXOnButton(string ingredient)
		{
			RecipeContextUI contextUI = contextUIController.GetContextUI<RecipeContextUI>(selected.transform);
			if (contextUI == null)
			{
				return;
			}
			int recipeIngredientIndex = dataProvider.GetRecipeIngredientIndex(selected.gameObject.id, ingredient);
			Button[] buttons = contextUI.ingredientListBinding.transform.GetComponentsInChildren<Button>(true);
			// The effect is parented to the ingredient list so it follows the list; an index
			// beyond the buttons is skipped.
			if (recipeIngredientIndex < buttons.Length)
			{
				Transform transform = buttons[recipeIngredientIndex].transform;
				GameObject gameObject = objectFactory.CreateParticleFX("updateRecipe", transform.position);
				gameObject.transform.SetParent(contextUI.ingredientListBinding.transform);
			}
		}

		/// <summary>
		/// Completes the selected recipe without the completeness check, tracking or tutorial event
		/// of UpgradeRecipeForSelected, and spawns the upgrade effect itself.
		/// </summary>
		public void ForceCompleteRecipeForSelected()
		{
			if (selected != null)
			{
				if (selected.gameObject.type == GameObjectType.KEEP)
				{
					persistenceManager.SaveServerPlayerData();
				}
				ObjectRecipeDataVO recipeData = dataProvider.GetRecipeData(selected.gameObject.id);
				RewardUpgradeXp(recipeData);
				string recipeOnCompleteAction = dataProvider.GetRecipeOnCompleteAction(selected.gameObject.id);
				actionController.HandleAction(recipeOnCompleteAction, selected.grid.cell, selected.GetPosition(), selected, selected);
				objectFactory.CreateParticleFX("keepUpdate", selected.GetPosition());
				HideRecipeContextForSelected();
			}
		}

		private void ShowCooldownSpeedUpForSelected(bool centerCamera = false)
		{
			if (selected != null && dataProvider.ShowContextUIForSelectedRecipeHolder(selected.gameObject.id))
			{
				contextUIController.DisableContextUI(selected.transform);
				HCSpeedUpContextUI contextUI = contextUIController.AssignContextUI<HCSpeedUpContextUI>("speedUpBig", selected.transform);
				// Starts with no callback; UpdateCooldownContextForSelected binds the priced
				// speed-up from the next frame on.
				contextUI.SetCallback(null);
				PlayOnSelectAudio();
				if (centerCamera)
				{
					CameraController activeController = cameraContainerController.activeController;
					ObjectViewController component = selected.viewObject.GetComponent<ObjectViewController>();
					activeController.LookAtPosition = ((component != null) ? component.ContextAnchor.position : selected.GetPosition());
					currentCameraZoom = Camera.main.orthographicSize;
					activeController.LerpZoom(gameConfig.defaultCameraZoom, 0.5f);
					isCameraZoomedIn = true;
				}
			}
		}

		private void UpdateCooldownContextForSelected()
		{
			// Runs every frame, so the fill, remaining time and price follow the cooldown as it
			// shrinks.
			if (selected != null && selected.hasRecipe && selected.recipe.currentState == RecipeState.COOLDOWN)
			{
				HCSpeedUpContextUI contextUI = contextUIController.GetContextUI<HCSpeedUpContextUI>(selected.transform);
				if (contextUI != null)
				{
					contextUI.SetFill(selected.recipe.cooldown, dataProvider.GetRecipeCompletionCooldown(selected.gameObject.id));
					contextUI.text.text = MergeKingdomUtils.GetFormattedTime(selected.recipe.cooldown);
					// The price comes from the remaining cooldown and the recipe's hard-currency
					// cost per minute.
					int cost = MergeKingdomUtils.GetTimedCost(selected.recipe.cooldown, dataProvider.GetHCPerMinuteCostForRecipe(selected.gameObject.id));
					contextUI.SetCost(cost.ToString());
					contextUI.SetCallback(delegate
					{
						// cost is captured from this frame, and selected is read again when the
						// button is pressed.
						SpeedUpAction(selected, cost);
					});
				}
			}
		}

		private void SpeedUpAction(Entity timedEntity, int cost)
		{
			// With enough hard currency, the cooldown is set to 0, and the next Execute moves the
			// holder to READY_TO_UPGRADE. Without it, the shop opens on gem packs.
			if (dataProvider.HasHC(cost))
			{
				if (timedEntity.hasRecipe)
				{
					timedEntity.recipe.cooldown = 0f;
				}
				// Hard currency is deducted by adding the negated cost.
				dataProvider.AddHardCurrency(-1 * cost);
				EconomyTracker.TrackSpend("gem", "keep_speed_up", cost, timedEntity.gameObject.type.ToString(), timedEntity.gameObject.id, timedEntity.gameObject.level);
			}
			else
			{
				draneDex.ChangeState("currency_shop_popup");
				ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
				EconomyTracker.TrackStoreFunnel("storeOpen", "null", "keep_speed_up");
			}
			// The context closes whether or not the speed-up was bought.
			HideRecipeContextForSelected();
		}
	}
}

/*
 * Drives harvester workers. Each frame it updates the list of autonomous harvesters, each sprite's
 * facing, the action cap, action regeneration and the action counter UI. As a tap, double-tap and
 * drag handler, it turns player input into harvest orders or recalls. An order assigns a harvester
 * to a harvestable entity's slots, sets its target and spends one worker action through the action
 * controller; a recall sends the harvester toward its hut and refunds the action when a slot was
 * freed. ExecuteHarvest applies the harvestable's configured rewards and charge use, public
 * helpers move and animate harvesters, and all action counts and regen time live in the shared
 * player data.
 */
using UnityEngine;
using Entitas;
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.UI.Context;
using BrataRen.MergeKingdom.UI;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.MergeKingdom.Controllers
{
	
	//Handles the taps on the world interface (dragging harvester to harvestables) and harvesting 
	public class HarvestController : TapHandler, DoubleTapHandler, DragHandler, IExecuteSystem
	{
		/// <summary>
		/// Services and config are resolved once in the constructor; the three controllers passed
		/// in handle actions, context UI and mission events.
		/// </summary>
		DataProvider dataProvider;
		GameConfig gameConfig;
		WorldController worldController;
		ActionController actionController;
		ContextUIController contextUIController;
		MissionController missionController;
		TutorialEvents tutorialEvents;
		ObjectFactory objectFactory;
		IsoTransform isoTransform;
		PlayerData playerData;
		DraneDex draneDex;

		/// <summary>
		/// State name saved in StartDrag and restored at the end of EndDrag;
		/// GiveHarvestOrderFromEndDrag overwrites it with "HarvesterOrder" so the restore sends the
		/// harvester off on its new order.
		/// </summary>
		string cachedState;
		/// <summary>
		/// Harvesters counted as autonomous, capped by gameConfig.maxAutonomousHarvesters and kept
		/// up to date in UpdateAutonomousHarvester.
		/// </summary>
		public List<Entity> autonomousHarvesters = new List<Entity> ();


		/// <summary>
		/// Resolves services from the ServiceLocator and loads config, tutorial and player data by
		/// key, so those must be registered before construction. Autonomous harvesting starts
		/// enabled.
		/// </summary>
		public HarvestController(WorldController worldController, ActionController actionController, ContextUIController contextUIController, MissionController missionController)
		{
			enableAutonomousHarvesters = true;
			this.worldController = worldController;
			this.actionController = actionController;
			this.contextUIController = contextUIController;
			this.missionController = missionController;

			dataProvider = ServiceLocator.Instance.GetService<DataProvider> ();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory> ();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform> ();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();

			gameConfig = dataProvider.GetData<GameConfig>("game_config");
			tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			playerData = dataProvider.GetData<PlayerData>("playerData");
		}

		/// <summary>
		/// When true, StartDrag and EndDrag leave harvesters untouched, so drags neither change
		/// their state nor give orders.
		/// </summary>
		public bool lockDragOfHarvesters { get; set; }

		public bool enableAutonomousHarvesters { get; set; }		

		public void Execute()
		{
			// Only harvesters that have a View are processed, and the action bookkeeping below
			// runs only when at least one exists.
			Entity[] harvesters = Pools.sharedInstance.game.GetEntities (Matcher.AllOf (GameMatcher.Harvester, GameMatcher.View));
			
			foreach (Entity harvester in harvesters) 
			{
				UpdateAutonomousHarvester (harvester);
				
				UpdateHarvesterOrientation(harvester);
			}
				
			if(harvesters.Length > 0)
			{
				CheckHutActionCapContribution();
				UpdateHarvesterActionTimer();
				UpdateHarvesterActionsUI();
			}
		}

		/// <summary>
		/// Finds the highest-level hut on a live grid cell (the first found wins a tie) and raises
		/// the player's max actions to the config base plus that hut's increase; with no such hut
		/// the base alone is used, and the max is never lowered here. Example: base 3 and a hut
		/// adding 2 give 5, so a stored max of 4 becomes 5 while a stored max of 6 stays.
		/// </summary>
		void CheckHutActionCapContribution()
		{
			Entity capHut = null; 
			Entity[] huts =  Pools.sharedInstance.game.GetEntities (Matcher.AllOf (GameMatcher.GameObject, GameMatcher.Hut));
			foreach(Entity hut in huts)
			{
				if(hut.hasGrid && hut.grid.cell != null && !hut.grid.cell.IsDead())
				{
					if(capHut == null || capHut.gameObject.level < hut.gameObject.level)
					{
						capHut = hut;
					}
				}
			}
			int capText = gameConfig.initialHarvesterMaxActions + (capHut != null ? capHut.hut.workActionCapIncrease : 0);
			if(capText > playerData.harvesterMaxActions)
				playerData.harvesterMaxActions = capText;
		}

		/// <summary>
		/// Accumulates frame time while below the cap and turns every full regen period into one
		/// action, carrying the remainder. Example: period 10 and 25 s accumulated give 2 actions
		/// and carry 5 s; if those 2 would pass the cap, actions clamp to the cap and the timer
		/// resets to 0.
		/// </summary>
		void UpdateHarvesterActionTimer()
		{
			if(playerData.harvesterCurrentActions < playerData.harvesterMaxActions)
			{
				playerData.harvesterCurrentActionRegenTime += Time.deltaTime;
				if(playerData.harvesterCurrentActionRegenTime > gameConfig.baseHarvesterActionRegenTime)
				{
					float timer = playerData.harvesterCurrentActionRegenTime % gameConfig.baseHarvesterActionRegenTime;
					int add = (int)(playerData.harvesterCurrentActionRegenTime / gameConfig.baseHarvesterActionRegenTime);

					playerData.harvesterCurrentActions += add;
					if(playerData.harvesterCurrentActions > playerData.harvesterMaxActions)
					{
						playerData.harvesterCurrentActions = playerData.harvesterMaxActions;
						playerData.harvesterCurrentActionRegenTime = 0f; 
					}
					else
					{
						playerData.harvesterCurrentActionRegenTime = timer;
					}
				}
			}
		}

		/// <summary>
		/// Below the cap, the timer text shows time left in the current period, e.g. period 60 with
		/// 45 accumulated shows 15 formatted. At the cap it shows "max" and zeroes the regen time,
		/// so a fresh period starts once an action is spent.
		/// </summary>
		void UpdateHarvesterActionsUI()
		{
			UIDataContext.SetAvailableHarvestersState(true);
			UIDataContext.SetAvailableHarvesterActions(playerData.harvesterCurrentActions, playerData.harvesterMaxActions);
			if(playerData.harvesterCurrentActions < playerData.harvesterMaxActions)
			{	
				string timer = MergeKingdomUtils.GetFormattedTime(gameConfig.baseHarvesterActionRegenTime - playerData.harvesterCurrentActionRegenTime);
				UIDataContext.SetAvailableHarvesterActionTimer(timer);
			}
			else 
			{
				UIDataContext.SetAvailableHarvesterActionTimer("max");
				playerData.harvesterCurrentActionRegenTime = 0f;
			}

			// The refill button is flagged only when no actions remain.
			UIDataContext.instance.SetValue("game.ui.player.worker_actions.refillButton", playerData.harvesterCurrentActions == 0, false);
		}


		/// <summary>
		/// Uses the x distance to the tween target: positive faces right, while zero or negative
		/// flips the sprite with a negative x scale. Abs keeps the magnitude so repeated calls do
		/// not alternate. Example: target x 5 and position x 3 give a positive difference and a
		/// positive scale.
		/// </summary>
		void UpdateHarvesterOrientation(Entity harvester)
		{
			//Flip the sprite based on the targeted position
			bool faceRight = harvester.tween.targetPosition.x - harvester.GetPosition().x > 0;
			Vector3 scale = harvester.transform.localScale;
			scale.x = Mathf.Abs (scale.x) * (faceRight ? 1 : -1);
			harvester.transform.localScale = scale;
		}


		/// <summary>
		/// Adds a harvester when the list is below the config cap, it is not already listed and its
		/// target fails IsTargetValid; removes it once its state is "Sleeping". The backward loop
		/// then drops any listed entity that lost its Harvester component, walking from the end so
		/// RemoveAt never skips an entry. Nothing changes while enableAutonomousHarvesters is
		/// false.
		/// </summary>
		void UpdateAutonomousHarvester(Entity harvester)
		{
			if(enableAutonomousHarvesters)
			{
				if(autonomousHarvesters.Count < gameConfig.maxAutonomousHarvesters && 
					!autonomousHarvesters.Contains(harvester) && 
					!IsTargetValid(harvester.harvester.target))
				{
					autonomousHarvesters.Add(harvester);
				}
				
				if (autonomousHarvesters.Contains(harvester) && 
					harvester.state.stateMachine.GetCurrStateName() == "Sleeping")
				{
					autonomousHarvesters.Remove(harvester);
				}

				for(int i=autonomousHarvesters.Count-1; i>=0; i--)
				{
					if(!autonomousHarvesters[i].hasHarvester)
					{
						autonomousHarvesters.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Each assigned entity that still has a Harvester component is removed from its
		/// harvestable target, with that target's context UI hidden if it has a view. It then gets
		/// hut id -1, is removed from the hut and is destroyed. Indices are walked from last to 0,
		/// and entries without the component are skipped.
		/// </summary>
		public void OnDestroyHut(Entity hut)
		{
			List<Entity> harvesters = hut.hut.GetAssignedHarvesters ();
			int count = harvesters.Count;
			while( count-- > 0)
			{
				Entity harvester = harvesters[count];
				if(harvester.hasHarvester)
				{
					if(harvester.harvester.target != null && harvester.harvester.target.hasHarvestable)
					{
						harvester.harvester.target.harvestable.Remove(harvester);
						if (harvester.harvester.target.hasView)
						{
							contextUIController.DisableContextUI(harvester.harvester.target.transform);
													}
					}
					harvester.harvester.hutUniqueId = -1;
					hut.hut.Remove(harvester);
					objectFactory.DestroyGameEntity(harvester);
				}
			}
		}

		//Harvests something
		public void ExecuteHarvest(Entity harvester)
		{
			// Applies the effects for the harvester's current target, then notifies the tutorial.
			HandleHarvestAction (harvester.harvester.target);

			TutorialSystem.Notify(tutorialEvents.completeHarvest);
		}

		//Performs the harvest behaviour associated with harvesting/touching the harvestable
		void HandleHarvestAction(Entity harvestable)
		{
			Vector3 harvestablePosition = harvestable.GetPosition ();
			ObjectDataVO objectData = dataProvider.GetObject (harvestable.gameObject.id);
			// The harvestable's own grid cell is used when it has one, otherwise the nearest empty
			// cell to its position; rewards need both a cell and object data.
			Cell closestCell = harvestable.hasGrid && harvestable.grid.cell != null ? harvestable.grid.cell : worldController.GetClosestEmptyCell (harvestablePosition);
			
			if (closestCell != null && objectData != null) 
			{
				// An XP reward is sent as its own action, which does not destroy the trigger,
				// before the configured harvest action runs.
				if(objectData.xpOnHarvesting > 0)
				{
					ActionData data = new ActionData ();
					data.id = "harvest_xp_reward";
					data.resultCount = objectData.xpOnHarvesting;
					data.type = ActionType.EXPERIENCE;
					data.destroyTrigger = false;
					actionController.HandleAction (data, closestCell, harvestablePosition, harvestable);
				}

				actionController.HandleAction (objectData.actionOnHarvest, closestCell, harvestablePosition, harvestable);
				// Each harvest counts as one HARVEST_FROM mission event.
				missionController.HandleMissionEvent(MissionType.HARVEST_FROM, 1, objectData.id, objectData.objectType, harvestablePosition);

				if(harvestable.hasHarvestable)
				{
					// Spends one charge. The depleted action runs whenever the count is 0 or below
					// after the decrement, e.g. 1 charge left becomes 0 and fires it.
					harvestable.harvestable.harvestCharges--;
					if(harvestable.harvestable.harvestCharges <= 0)
					{
						actionController.HandleAction (objectData.actionOnHarvestChargeDepleted, closestCell, harvestablePosition, harvestable);
					}
				}
			} 
			else 
			{
				// Only one reason is logged, with object data checked before the cell.
				string debugLog = string.Empty;
				if (objectData == null) debugLog = "Object data not found, will not call action";
				else if (closestCell == null) debugLog = "Not enough space, will not call action";
				
				Debug.LogError (debugLog);
			}

			// Tracking happens whenever object data exists, even if no cell was found and no
			// action ran.
			if (objectData != null)
				GameTracker.TrackHarvest( objectData.objectType.ToString(), objectData.id, objectData.level, objectData.xpOnHarvesting);
		}

		public void AddBeanToHut(string hutId, Entity hut)
		{
			// The action id is the prefix plus the hut id, e.g. "h1" gives "add_beans_to_h1"; the
			// hut must have a grid component since its cell is passed.
			actionController.HandleAction ("add_beans_to_" + hutId, hut.grid.cell, hut.GetPosition(), hut, hut);
		}

		/// <summary>
		/// Saves the current state name before switching a draggable harvester to
		/// "HarvesterDragged", so EndDrag can restore it. Returns false in every case, as do Drag
		/// and EndDrag.
		/// </summary>
		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasHarvester && !lockDragOfHarvesters) 
			{
				cachedState = dragged.state.stateMachine.GetCurrStateName ();
				dragged.state.stateMachine.SetState ("HarvesterDragged");
			}

			return false; 
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
			return false; 
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasHarvester && !lockDragOfHarvesters)
			{

				// Checks run in a fixed order: no actions left, then no free world space, and only
				// then the drop cell. With no actions, the refill screen opens if the shop is
				// enabled.
				if(playerData.harvesterCurrentActions <= 0)
				{
					objectFactory.ShowFloatingTextInWorld("Out of actions!", dragged.GetPosition(), 2, Color.white, 65, 100, LeanTweenType.linear, "floatingText");
					if (dataProvider.IsShopEnabled())
					{
						draneDex.ChangeState("refill_actions");
					}
				}
				else if(!worldController.IsThereFreeSpace())
				{
					objectFactory.ShowFloatingTextInWorld("No Space!", dragged.GetPosition(), 2, Color.white, 65, 100, LeanTweenType.linear, "floatingText");
				}
				else 
				{
					// The touch is converted to grid coordinates and truncated to ints for the
					// lookup, e.g. (3.7, 2.2) reads cell (3, 2).
					Vector2 pos = isoTransform.ScreenToCart (touchPos);
					Cell endDragCell = worldController.GetCell ((int)pos.x, (int)pos.y);

					// Only a live, occupied cell whose occupant is harvestable leads to an order;
					// any other drop just restores the saved state.
					if (endDragCell != null && !endDragCell.IsDead() && !endDragCell.IsEmpty() && endDragCell.GetOccupant().hasHarvestable) 
					{
						//Take is full into constraints
						Entity harvestable = endDragCell.GetOccupant();
						if(harvestable.hasObjectContainer && harvestable.objectContainer.IsFull())
						{
							objectFactory.ShowFloatingTextInWorld("Can't harvest", harvestable.GetPosition(), 2, Color.white, 65, 100, LeanTweenType.linear, "floatingText");
						}
						else if (HasHarvestableEmptySlots (harvestable, dragged)) 
						{
							GiveHarvestOrderFromEndDrag(dragged, harvestable);
						}
						else 
						{
							MakeSpaceForNewHarvesterFromEndDrag(dragged, harvestable);
							GiveHarvestOrderFromEndDrag(dragged, harvestable);
						}
					}
				}
				
				// Runs on every drop of a draggable harvester, restoring either the pre-drag state
				// or "HarvesterOrder" when an order was given.
				dragged.state.stateMachine.SetState (cachedState);
			}			

			return false; 
		}

		/// <summary>
		/// Takes the entity that GetRandomEntity returns for the dragged harvester and unassigns it
		/// from the harvestable. If it is still a harvester, it is sent toward its hut with no
		/// target and one action is refunded.
		/// </summary>
		void MakeSpaceForNewHarvesterFromEndDrag(Entity harvester, Entity harvestable)
		{
			Entity oldestHarvester = harvestable.harvestable.GetRandomEntity (harvester);
			if (oldestHarvester != null) 
			{
				harvestable.harvestable.Remove (oldestHarvester);

				if(oldestHarvester.hasHarvester)
				{
					oldestHarvester.state.stateMachine.SetState ("HarvesterMoveToHut");
					oldestHarvester.harvester.target = null;

					RefundHarvestAction();
				}
			}
		}

		//When you drag your finger over a harvestable
		void GiveHarvestOrderFromEndDrag(Entity harvester, Entity harvestable)
		{
			//Remove from old target
			if (harvester.harvester.target != null && harvester.harvester.target.hasHarvestable && harvester.harvester.target != harvestable) 
			{
				harvester.harvester.target.harvestable.Remove(harvester);
			}

			// The old harvestable is released only when it differs from the new one, so dropping
			// on the same target keeps its assignment; a worker action is spent either way.
			harvester.harvester.target = harvestable;
			harvestable.harvestable.Assign(harvester);						

			TutorialSystem.Notify(tutorialEvents.getHarvestAction);

			cachedState = "HarvesterOrder";

			UseWorkerAction();
		}

		/// <summary>
		/// Both action helpers only send a fixed action id to the action controller, with no cell
		/// or position.
		/// </summary>
		public void RefundHarvestAction()
		{
			actionController.HandleAction ("refund_worker_action", null, null);
		}

		public void UseWorkerAction()
		{
			actionController.HandleAction ("use_worker_action", null, null);
		}

		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		//Sends back the harvesters working on the tapped harvestable
		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			// Recalls every harvester assigned to the tapped harvestable, walking indices from
			// last to first. A harvester whose target is still harvestable is released from it,
			// shows "Cancel" and refunds an action. Each one with a Harvester component is then
			// sent toward its hut with its target cleared.
			if (tapped != null && tapped.hasHarvestable) 
			{
				for (int i = tapped.harvestable.HarvesterCount () - 1; i >= 0; i--)
				{
					Entity harvester = tapped.harvestable.GetEntity (i);
					if (harvester.hasHarvester) 
					{

						if(harvester.harvester.target != null && harvester.harvester.target.hasHarvestable)
						{
							harvester.harvester.target.harvestable.Remove (harvester);
							objectFactory.ShowFloatingTextInWorld("Cancel", harvester.harvester.target.GetPosition(), 2, Color.white, 65, 100, LeanTweenType.linear, "floatingText");
							RefundHarvestAction();
						}

						harvester.state.stateMachine.SetState ("HarvesterMoveToHut");
						harvester.harvester.target = null;
					}
				}
			}
			return false; 
		}

		//Used during a double tap harvestable
		public bool DoubleTap(Vector2 touchPos, Entity doubleTapped)
		{
			// Acts only on a harvestable, and only when any Harvester entity exists. The first
			// failing check picks the message: space, then a free harvester, then CanHarvest, then
			// remaining actions.
			if (doubleTapped != null && doubleTapped.hasHarvestable && AreThereHarvestarbles ()) 
			{
				Entity harvester = GetAvailableHarvester ();
				bool noSpace = !worldController.IsThereFreeSpace();
				bool noFreeHarvester = harvester == null;
				bool canHarvest = CanHarvest(doubleTapped);
				bool outOfActions = playerData.harvesterCurrentActions == 0;

				string floatingText = string.Empty;
				if (noSpace) floatingText = "No Space!";
				else if (noFreeHarvester) floatingText = "No free workers";
				else if (!canHarvest) floatingText = "Can't harvest";
				else if (outOfActions) floatingText = "Out of actions!";

				if (!string.IsNullOrEmpty(floatingText))
				{
					objectFactory.ShowFloatingTextInWorld(floatingText, doubleTapped.GetPosition(), 2, Color.white, 65, 100, LeanTweenType.linear, "floatingText");
					// The refill screen opens when actions are zero and the shop is enabled,
					// whichever message was shown.
					if (outOfActions && dataProvider.IsShopEnabled())
					{
						draneDex.ChangeState("refill_actions");
					}
				}
				else
				{
					// Unlike the drag path, the order state is set directly because there is no
					// pre-drag state to restore.
					harvester.harvester.target = doubleTapped;
					doubleTapped.harvestable.Assign (harvester);
					harvester.state.stateMachine.SetState ("HarvesterOrder");
					UseWorkerAction();

					TutorialSystem.Notify(tutorialEvents.getHarvestAction);
				}
			}
			return false; 
		}

		//Ensures the target has a view and a grid position
		public bool IsTargetValid (Entity target)
		{
			// A target lacking any of a view, a grid, a placed cell or Harvestable lets
			// UpdateAutonomousHarvester add the harvester to the autonomous list.
			return target != null && target.hasView && target.hasGrid && target.grid.cell != null && target.hasHarvestable;
		}

		public bool AreThereHarvestarbles()
		{
			// True when any entity has the Harvester component, with or without a view.
			return Pools.sharedInstance.game.GetGroup(GameMatcher.Harvester).count > 0;
		}

		//Returns a Harvester from the pool that doesn't have a target
		public Entity GetAvailableHarvester()
		{
			// Returns the first match in query order: a harvester with a view whose target is null
			// or no longer harvestable and whose current state allows selection. Returns null when
			// none qualifies.
			Entity[] harvesters = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Harvester, GameMatcher.View));
			foreach (Entity harvester in harvesters) 
			{
				bool hasNoTarget = harvester.harvester.target == null || !harvester.harvester.target.hasHarvestable;
				bool isAvailableForSelection = harvester.state.stateMachine.currentState.IsAvailableForSelection();
		
				if (hasNoTarget && isAvailableForSelection)
				{
					return harvester;
				}					
			}
			return null;
		}

		//Checks if the selected harvestable has a grid position, free space and there are not too many harvesters working on it
		public bool CanHarvest(Entity harvestable)
		{
			// Also requires free world space and a container that is absent or not full; no entity
			// is ignored in the slot count here.
			return HasHarvestableEmptySlots (harvestable) && 
					worldController.IsThereFreeSpace() && 
					(!harvestable.hasObjectContainer || harvestable.hasObjectContainer && !harvestable.objectContainer.IsFull());
		}

		//Returns true if the amount of harvester assigned to the harvestable is less than its max working harvester
		public static bool HasHarvestableEmptySlots(Entity harvestable, Entity ignore = null)
		{
			// False for null or non-harvestable entities. Example: max 2 with 2 counted gives
			// false, while 1 counted gives true.
			return harvestable != null && harvestable.hasHarvestable && harvestable.harvestable.HarvesterCount(ignore) < harvestable.harvestable.maxWorkingHarvester;
		}
		
		public Entity GetHut (Entity harvester)
		{
			// Looks the hut up by the harvester's stored unique id, which OnDestroyHut sets to -1.
			return worldController.GetGridEntityByUniqueIdFast (harvester.harvester.hutUniqueId);
		}

		public Entity SpawnFromHut (Entity harvester, Entity hutEntity = null)
		{
			// Falls back to the harvester's own hut, which must be non-null since its position is
			// read.
			Entity hut = hutEntity != null ? hutEntity : GetHut (harvester);
			
			//Make sure the harvester is enabled and set its position
			harvester.SetPosition (hut.GetPosition ());
			harvester.viewObject.SetActive (true);

			return hut;
		}

		//Tween the harvester to its target
		public void TweenHarvesterToTarget(Entity harvester)
		{
			// Clears any running tween and the walk and harvest flags first. Travel time is
			// distance over move speed, e.g. 6 units at speed 2 takes 3 seconds at a linear pace;
			// the target must be set.
			StopHarvesterTween(harvester);
			harvester.FlatZCoordinate ();

			//Calculate time based on distance and the speed trait
			float distance = Vector3.Distance (harvester.GetPosition (), harvester.harvester.target.GetPosition ());
			float time = distance / harvester.harvester.moveSpeed;
			harvester.MoveToPosition(harvester.harvester.target.GetPosition(), time, Easing.Functions.Linear);
			harvester.viewObject.SetActive (true);
			Animate(harvester, "walk", true);
		}

		//Moves the harvester back to his hut
		public void TweenHarvesterToHut(Entity harvester)
		{
			StopHarvesterTween(harvester);
			harvester.FlatZCoordinate ();
			
			Entity hut = GetHut (harvester);
			
			// The destination is the hut position shifted by the configured offset, timed at
			// distance over move speed as in TweenHarvesterToTarget.
			Vector3 homePosition = hut.GetPosition() + gameConfig.harvesterOffsetFromHome.ToVector3();

			float distance = Vector3.Distance (harvester.GetPosition (), homePosition);
			float time = distance / harvester.harvester.moveSpeed;
			harvester.MoveToPosition(homePosition, time, Easing.Functions.Linear);
			Animate(harvester, "walk", true);
		}

		public void Animate(Entity harvester, string animationBool, bool state)
		{
			// Does nothing when the view has no Animator.
			Animator animator = harvester.viewObject.GetComponent<Animator>();
			
			if(animator != null)
			{
				animator.SetBool(animationBool, state);
			}			
		}

		public void StopHarvesterTween(Entity harvester)
		{
			harvester.StopTween ();
			Animate(harvester, "walk", false);
			Animate (harvester, "harvest", false);
		}

		public void UpdateHarvesterBar(Transform anchored, float currentValue, float maxValue, string iconState = null, bool lerp = false, float duration = 0.2f)
		{
			// Assigns the "harvestContext" bar anchored to the transform. Without lerp the fill is
			// set at once; otherwise it is animated over the duration, 0.2 s by default.
			IconFillBarContextUI contextUi = contextUIController.AssignContextUI<IconFillBarContextUI>("harvestContext", anchored);
			contextUi.EnableIcon(iconState);

			if(!lerp)
			{
				contextUi.SetFill (currentValue, maxValue);
			}
			else
			{
				contextUi.AnimateFill(currentValue, 0, maxValue, duration);
			}		
		}

		public void ShowHarvesterContextUI(Transform anchored, string type)
		{
			// A null or empty type shows nothing; otherwise the icon appears over an empty 0-of-0
			// bar.
			if(!string.IsNullOrEmpty(type))
			{
				IconFillBarContextUI contextUi = contextUIController.AssignContextUI<IconFillBarContextUI>("harvestContext", anchored);
				contextUi.EnableIcon(type);
				contextUi.SetFill (0, 0);
			}
		}
	}
}

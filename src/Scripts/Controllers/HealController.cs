/*
 * Drives land healing by phoenix spirits. Heal runs as a coroutine: it picks the nearest dead
 * cell, calls HealCell on the grid renderer, and creates a phoenix entity that hops to a random
 * nearby point and then flies to that cell. Execute polls all phoenix entities each frame. When
 * one sits on its cell, Execute plays the heal effects, sends leftover power on to new spirits
 * through AnimateSpiritSplit and Heal, runs ExecuteOnHealAction if the cell is no longer dead, and
 * destroys the phoenix. Initialize must run before the other members, because it resolves the
 * data, iso and factory services they use.
 */
using System.Collections;
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;
using BrataRen.MergeKingdom.UI;
using BrataRen.Framework;
using BrataRen.Framework.GUI;
using System;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.Controllers
{
	public class HealController : IInitializeSystem, IExecuteSystem, TapHandler, DragHandler
	{
		public delegate void HealEntityDelegate(Entity entity);
		public delegate void WillDiscoverDelegate(ObjectDataVO objectData);

		private GridController gridController;
		private GridRenderController gridRenderController;
		private WorldController worldController;
		private MissionController missionController;
		public ActionController actionController;
		public VialOfKnowledgeController vialOfKnowledgeController;
		private DataProvider dataProvider;
		private IsoTransform isoTransform;
		private ObjectFactory objectFactory;
		private PersistenceManager persistenceManager;

		public bool lockDiscovery = false;
		/// <summary>
		/// When true, EndDrag ignores every drop.
		/// </summary>
		public bool lockDrag = false;

		/// <summary>
		/// Raised from ExecuteOnHealAction with the footprint's occupant once all of its cells are
		/// healed.
		/// </summary>
		public static event HealEntityDelegate OnHealEntity;
		/// <summary>
		/// Raised after a newly discovered object's rewards have been granted.
		/// </summary>
		public static event WillDiscoverDelegate WillDiscoverEntity;

		public HealController(GridController gridController, GridRenderController gridRenderController, WorldController worldController, MissionController missionController, PersistenceManager persistenceManager)
		{
			this.gridController = gridController;
			this.gridRenderController = gridRenderController;
			this.worldController = worldController;
			this.missionController = missionController;
			this.persistenceManager = persistenceManager;
		}

		public void Initialize()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
		}

		public void Execute()
		{
			Entity[] phoenixGroup = Pools.sharedInstance.game.GetEntities(GameMatcher.Phoenix);
			foreach (Entity phoenix in phoenixGroup)
			{
				Vector2 healedCellWorldPos = isoTransform.CartToIsoCenter(phoenix.phoenix.healingCell.row, phoenix.phoenix.healingCell.column);
				// A phoenix counts as arrived only when its position practically equals the iso
				// centre of its healing cell.
				bool hasReachedDestination = ((Vector2)phoenix.GetPosition() - healedCellWorldPos).sqrMagnitude < Mathf.Epsilon;
				if (hasReachedDestination)
				{
					Cell healingCell = phoenix.phoenix.healingCell;
					// Applies the visual heal with the full power, while the grid data was already
					// handed to HealCell when Heal launched this phoenix.
					gridRenderController.HealCellVisually(healingCell, phoenix.phoenix.healingPower);
					GameObject objectToInstantiateGO = objectFactory.CreateParticleFX(dataProvider.GetTileHealEffectPathForTile(healingCell.typeId), healedCellWorldPos);
                    // Power the cell did not need goes to new spirits that start from this cell.
                    AnimateSpiritSplit(phoenix.phoenix.leftoverHealingPower, healingCell, healedCellWorldPos);

                    // On a partial heal the cell stays dead, so heal actions and the HEAL_LAND
                    // mission event fire only once the cell is alive.
                    if (!healingCell.IsDead())
					{
						ExecuteOnHealAction(healingCell, healedCellWorldPos);
						missionController.HandleMissionEvent(MissionType.HEAL_LAND, 1, string.Empty, GameObjectType.NONE, healedCellWorldPos);
					}
					// Destroying the entity drops it from the Phoenix group, so each arrival is
					// handled once.
					objectFactory.DestroyGameEntity(phoenix, false);
				}
			}
		}

        /// <summary>
        /// Splits leftover power into spirits taken from the object data, subtracting each spirit's
        /// landHealingPower until nothing is left, and the break on non-positive power prevents an
        /// endless loop. Example with spirit powers [3, 10] in data order and leftover 5: 3 is
        /// picked, leaving 2; 3 is picked again as the fallback, leaving -1, so two spirits of
        /// power 3 fly.
        /// </summary>
        private void AnimateSpiritSplit(float leftOver, Cell healingCell, Vector3 targetPos)
        {
            while (leftOver > 0f)
            {
                ObjectDataVO objectData = GetPhoenixWithHealingPower(leftOver);
                if (objectData.landHealingPower <= 0f)
                {
                    break;
                }
                leftOver -= objectData.landHealingPower;
                // Passing the healing cell as both the trigger and the ignored cell starts the
                // spirit there and sends it to a different dead cell.
                IEnumerator iterator = Heal(objectData, objectData.landHealingPower, healingCell, healingCell);
                SceneAttachment.AttachCoroutine(iterator);
            }
        }

        /// <summary>
        /// Scans object_data for phoenix spirits of the PHOENIX spawn type. The first match is the
        /// fallback. Any later match whose power fits within healingPower replaces it, so the last
        /// fitting match in data order wins.
        /// </summary>
        private ObjectDataVO GetPhoenixWithHealingPower(float healingPower)
        {
            ObjectDataVO best = null;
            List<ObjectDataVO> objects = dataProvider.GetData<ObjectDataRoot>("object_data").root;
            foreach(ObjectDataVO objectData in objects)
            {
                if (objectData.objectType.Equals(GameObjectType.PHOENIX_SPIRIT)
                    && objectData.spawnType.Equals(SpawnType.PHOENIX))
                {
                    if (best == null || objectData.landHealingPower <= healingPower)
                    {
                        best = objectData;
                    }
                }
            }

            return best;
        }

		/// <summary>
		/// Does nothing when objectData is null, the power is not positive or no dead cell is
		/// found.
		/// </summary>
		public IEnumerator Heal(ObjectDataVO objectData, float healingPower, Cell triggerCell, Cell ignoreCell = null)
		{
			if (objectData != null && healingPower > 0f)
			{
				Cell deadCell = worldController.GetClosestDeadCell(triggerCell.row, triggerCell.column, ignoreCell);
				if (deadCell != null)
				{
					Entity phoenix = objectFactory.CreatePhoenixEntity(objectData);
					phoenix.phoenix.healingCell = deadCell;
					phoenix.phoenix.healingPower = healingPower;
					// Leftover is computed from deadHP before HealCell runs and is clamped at
					// zero. For example, power 10 on a cell with deadHP 4 leaves 6, and power 10
					// on deadHP 12 leaves 0.
					float leftoverPower = healingPower - deadCell.deadHP;
					if (leftoverPower < 0f)
					{
						leftoverPower = 0f;
					}
					phoenix.phoenix.leftoverHealingPower = leftoverPower;
					GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "Will heal with power: " + healingPower + " and leftover power: " + leftoverPower);
					gridRenderController.HealCell(deadCell, healingPower);
					GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "Cell dead hp: " + deadCell.deadHP + " row: " + deadCell.row + " column: " + deadCell.column);
					
					Vector2 initPos = isoTransform.CartToIsoCenter(triggerCell.row, triggerCell.column);
					phoenix.SetPosition(initPos);
					phoenix.FlatZCoordinate();
					float distance;
					float duration;
					// First leg: a hop of unit length in a random direction with an overshooting
					// ease. Duration is distance divided by moveSpeed, so a moveSpeed of 2 gives
					// half a second.
					Vector3 targetPos = phoenix.GetPosition() + (Vector3)UnityEngine.Random.insideUnitCircle.normalized;
					distance = Vector3.Distance(targetPos, phoenix.GetPosition());
					duration = distance / objectData.moveSpeed;
					phoenix.MoveToPosition(targetPos, duration, Easing.Functions.BackEaseOut);
					yield return new WaitForSeconds(duration);
					// The phoenix may have lost its view during the wait, and in that case the
					// second leg, an accelerating flight to the dead cell's centre, is skipped.
					if (phoenix.hasView)
					{
						Vector2 healedCellWorldPos = isoTransform.CartToIsoCenter(deadCell.row, deadCell.column);
						distance = Vector3.Distance(healedCellWorldPos, phoenix.GetPosition());
						duration = distance / objectData.moveSpeed;
						phoenix.MoveToPosition(healedCellWorldPos, duration, Easing.Functions.QuadraticEaseIn);
					}
				}
			}
		}

		/// <summary>
		/// Runs what follows from healing an object's footprint: heal action, OnHealEntity,
		/// discovery rewards, healed flag, tutorial events, the reveal animation and a save for
		/// keeps. Returns early for null or empty cells, and does nothing until every footprint
		/// cell is healed.
		/// </summary>
		public void ExecuteOnHealAction(Cell healedCell, Vector3 healPos)
		{
			if (healedCell == null || healedCell.IsEmpty())
			{
				return;
			}

			if (gridController.AreAllCellsInFootprintHealed(healedCell))
			{
				ObjectDataVO objectData = dataProvider.GetObject(healedCell.GetOccupant().gameObject.id);
				if (!string.IsNullOrEmpty(objectData.actionOnHeal))
				{
					actionController.HandleAction(objectData.actionOnHeal, healedCell, healPos, healedCell.GetOccupant(), healedCell.GetOccupant());
				}

				if(OnHealEntity != null)
				{
					OnHealEntity(healedCell.GetOccupant());
				}

				// Discovery rewards run only when the object is discoverable and DiscoverItem
				// returns true.
				if (objectData.isDiscoverable && dataProvider.DiscoverItem(objectData.id))
				{
					UIDataContext.SetDiscroveredItem(objectData.imagePath, objectData.displayName);
					actionController.HandleAction(objectData.actionOnDiscovery, healedCell.GetOccupant(), healedCell.GetOccupant());
					GameTracker.TrackDiscovery(objectData.objectType.ToString(), objectData.id, objectData.level, objectData.xpOnDiscovery);
					vialOfKnowledgeController.OnDiscoverItem(healPos, objectData);
					if (objectData.xpOnDiscovery > 0)
					{

						// Discovery XP goes through the ordinary action pipeline as an EXPERIENCE
						// action that keeps its trigger.
						BrataRen.MergeKingdom.Data.ActionData actionData = new BrataRen.MergeKingdom.Data.ActionData();
						actionData.id = "disc_xp_reward";
						actionData.resultCount = objectData.xpOnDiscovery;
						actionData.type = ActionType.EXPERIENCE;
						actionData.destroyTrigger = false;
						actionController.HandleAction(actionData, null, healPos, null);
					}

					if (WillDiscoverEntity != null)
					{
						WillDiscoverEntity(objectData);
					}

					// Notify tutorial
					TutorialSystem.Notify("discovered_" + objectData.id);
				}

				if (!healedCell.GetOccupant().isEntityIsHealed)
				{
					healedCell.GetOccupant().isEntityIsHealed = true;
				}

				TutorialSystem.Notify("healed_" + objectData.id);

				UpdateAllFootprintCellsFromCell(healedCell);
				// Save data if a keep is healed
				if (objectData != null && objectData.objectType == GameObjectType.KEEP)
                {
					// Healing a keep saves the player data to the server at once.
					persistenceManager.SaveServerPlayerData(null, null);
				}
			}
		}

		/// <summary>
		/// Finds the highest-priority footprint entity at the cell and plays its reveal animation
		/// as an attached coroutine, and does nothing when there is none.
		/// </summary>
		private void UpdateAllFootprintCellsFromCell(Cell healedCell)
		{
			Entity footprintEntity = gridController.GetHighestPriorityFootprintEntity(healedCell);
			if (footprintEntity == null)
			{
				return;
			}
			SceneAttachment.AttachCoroutine(gridRenderController.DoRevealFootprintAnimation(footprintEntity, false, false));
		}

		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			// A tap on a cell shows that cell's HP bar, and the method returns false in every
			// case.
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(touchPos);
			Cell cell = worldController.GetCell(worldPos);
            if (cell != null)
            {
				gridRenderController.ShowHPBar(cell, 0f);
			}
			return false;
		}

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			return false;
		}

		public bool Drag(Vector2 touchPox, Entity dragged)
		{
			return false;
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			// A dropped phoenix spirit triggers its actionOnTap on the target cell only if that
			// cell is dead, has no cloud and borders healed land. Any other drop changes nothing.
			if (!lockDrag && dragged != null && dragged.hasGameObject)
            {
				ObjectDataVO objectData = dataProvider.GetObject(dragged.gameObject.id);
				if (objectData.objectType.Equals(GameObjectType.PHOENIX_SPIRIT))
                {
					Vector3 worldPos = Camera.main.ScreenToWorldPoint(touchPos);
					Cell cell = worldController.GetCell(worldPos);
					if (cell != null && cell.IsDead() && !worldController.HasCloudAt(cell.row, cell.column)
						&& worldController.IsCellDeadAndAdjentToHealedLand(cell))
					{
						actionController.HandleAction(objectData.actionOnTap, cell, worldPos, dragged);
					}
				}
            }
			return false;
		}
	}
}

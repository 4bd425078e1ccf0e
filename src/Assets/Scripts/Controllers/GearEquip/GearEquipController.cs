/*
 * Lets the player drag gear onto heroes on the grid and tap a hero to see and manage its
 * equipment. During a gear drag, each time the pointer enters a new cell, every gear holder is
 * marked as able or unable to take the gear. A hero in that cell is previewed with an equip or a
 * replace context. Ending the drag over a hero that passes the level and slot check equips the
 * gear. The dragged entity is destroyed, any returned gear is spawned back, total power is
 * refreshed and combat data is saved. Tapping a hero outside the tutorial opens the expanded gear
 * UI and moves the camera to it; that UI's callbacks open the hero card or promote the hero.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using BrataRen.MergeKingdom.UI.Controller;

using Entitas;

using UnityEngine;
using UnityEngine.Events;

using System;
using System.Collections.Generic;
using System.Linq;


namespace BrataRen.MergeKingdom.Controllers
{
	public class GearEquipController : IInitializeSystem, DragHandler, TapHandler
	{
		DataProvider dataProvider;
		IsoTransform isoTransform;

		ObjectFactory objectFactory;
		CameraContainerController cameraContainerController;
		PersistenceManager        persistenceManager;
		DraneDex draneDex;
		AudioService audioService;

		TotalPowerIndicatorHUDController totalPowerIndicatorHudController;

		WorldController worldController;
		ContextUIController contextUiController;
		ActionController actionController;

		/// <summary>
		/// Not assigned in this class; it is only handed on to the expanded context UI.
		/// </summary>
		public CraftingPanelController craftingPanelController;

        /// <summary>
        /// The cell under the pointer at the last Drag call, used to refresh the HUD only when the
        /// cell changes. StartDrag nulls it so the first Drag always refreshes.
        /// </summary>
        Cell lastDragCell;

		/// <summary>
		/// The hero whose expanded gear UI was last opened, or null after a tap that did not open
		/// it.
		/// </summary>
		Entity currGearHolder;

		Entity currDragging;

		public GearEquipController(WorldController worldController,
		                           ContextUIController contextUiController,
		                           ActionController actionController,
		                           CameraContainerController cameraContainerController,
		                           PersistenceManager persistenceManager,
		                           TotalPowerIndicatorHUDController totalPowerIndicatorHudController)
		{
			this.worldController      = worldController;
			this.contextUiController  = contextUiController;
			this.actionController     = actionController;
			this.cameraContainerController = cameraContainerController;
			this.persistenceManager        = persistenceManager;
			this.totalPowerIndicatorHudController = totalPowerIndicatorHudController;
		}

		public void Initialize()
		{
			dataProvider    = ServiceLocator.Instance.GetService<DataProvider>();
			isoTransform    = ServiceLocator.Instance.GetService<IsoTransform>();
			objectFactory   = ServiceLocator.Instance.GetService<ObjectFactory>();
            draneDex   = ServiceLocator.Instance.GetService<DraneDex>();
            audioService = ServiceLocator.Instance.GetService<AudioService>();
		}

        #region TapHandler

        public bool TapDown(Vector2 touchPos, Entity tapped) {
		    
		    return false;
		}

        public bool TapUp(Vector2 touchPos, Entity tapped) {
			// Any tapped entity, including null, is passed on; ShowEquippedGearHUD filters out
			// non-holders.
			ShowEquippedGearHUD(tapped);
			
			return false;
		}
        #endregion

		#region DragHandler

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			lastDragCell    = null;
			currGearHolder  = null;
			currDragging    = dragged;

			return false;
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
            if (dragged != null && dragged.hasGameObject && dragged.gameObject.type.Equals(GameObjectType.GEAR))
			{
				// Screen position converted to cartesian grid coordinates and truncated to cell
				// indices, so (3.7, 2.2) selects cell (3, 2).
				Vector2  pos      = isoTransform.ScreenToCart(touchPos);
				Cell     currCell = worldController.GetCell((int)pos.x, (int)pos.y);

                // GetCell may return null off the grid, and moving onto null still counts as a
                // change.
                if (currCell != lastDragCell)
				{
					// Re-marking all heroes also overwrites the preview from the previous cell.
					ShowCanEquipGearHUD(dragged);

					lastDragCell = currCell;

					// Preview only over a live, occupied cell whose occupant is not the dragged
					// gear itself.
					if(dragged != null && lastDragCell != null && !lastDragCell.IsDead() && !lastDragCell.IsEmpty() && lastDragCell.GetOccupant() != dragged)
					{
						ShowPreEquipGearHUD(dragged, lastDragCell.GetOccupant());
					}
				}
			}

			return false;
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			// Cleared before the equip attempt. The drag handler's result is whether the gear was
			// equipped.
			currDragging    = null;

			bool result = TryEquipGearToHero(touchPos, dragged);

			return result;
		}
		#endregion

		void ShowCanEquipGearHUD(Entity gear)
		{
			// mark every hero as able or unable to equip this gear

			var gearHolders = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GearHolder, GameMatcher.HeroLevel));

			foreach(Entity holder in gearHolders)
			{
				GearData gearData = dataProvider.GetGearData(gear.gameObject.id);

				// A hero qualifies when the level derived from its experience is at least
				// minHeroLevel and its holder accepts the gear type. With minHeroLevel 5 and a
				// hero at level 4, it gets gearCannotEquip.
				bool canEquip = (gearData.minHeroLevel <= dataProvider.GetHeroLevelData(holder.heroLevel.experience).level) && holder.gearHolder.CanEquip(gearData.type);

				var type = canEquip ? "gearCanEquip" : "gearCannotEquip";
				contextUiController.AssignContextUI(type, holder.viewObject.transform);
			}
		}

		void ShowPreEquipGearHUD(Entity gear, Entity gearHolder)
		{
			// gearHolder could be null - not dragging, or over something that is not a grid object with a gear holder
			if(gearHolder != null && gearHolder.hasGameObject && !string.IsNullOrEmpty(gearHolder.gameObject.id))
			{
				// if the slot for this gear type is empty show gear equip context, otherwise show gear replace context

				if(gearHolder.hasGearHolder)
				{
					GearData gearData = dataProvider.GetGearData(gear.gameObject.id);

					if(gearData != null)
					{
						// When the hero cannot equip, nothing is assigned and the can/cannot mark
						// from ShowCanEquipGearHUD stays.
						bool canEquip    = (gearData.minHeroLevel <= dataProvider.GetHeroLevelData(gearHolder.heroLevel.experience).level) && gearHolder.gearHolder.CanEquip(gearData.type);

						if(canEquip)
						{
							// An empty slot shows the equip context with the slot-type icon. A
							// filled slot shows the replace context with the current gear's image
							// and level.
							if (gearHolder.gearHolder.IsSlotEmpty(gearData.type))
							{
								contextUiController.AssignContextUI("gearEquip", gearHolder.viewObject.transform);

								UIDataContext.instance.SetValue("game.grid.gear.equip.image", dataProvider.GetGearTypeIcon(gearData.gearSlotType), false);

							}
							else
							{
								contextUiController.AssignContextUI("gearReplace", gearHolder.viewObject.transform);
								UpdateReplaceGearHUDImage(gearHolder, gearData.type);

							}
						}
					}
				}
			}
		}

		void ShowEquippedGearHUD(Entity gearHolder)
		{
			// use contextUI to show equipped gears with stat increases
			if(gearHolder != null && gearHolder.hasGameObject && !string.IsNullOrEmpty(gearHolder.gameObject.id)  && gearHolder.hasGearHolder && !Framework.Tutorial.TutorialSystem.IsTutorialActive() )
			{
				// Set only on the path that opens the expanded UI.
				currGearHolder = gearHolder;

				GearEquipExpandedContextUI ui = contextUiController.AssignContextUI<GearEquipExpandedContextUI>("gearEquipExpanded", gearHolder.transform);

				// The callbacks capture this hero, so its buttons act on it even after another
				// hero is tapped.
				ui.Setup(gearHolder, () => { OpenHeroCard(gearHolder); },
						             () => { IncreaseHeroPromotionLevel(gearHolder); },
				                     dataProvider,
				                     actionController,
				                     worldController,
				                     craftingPanelController,
				                     totalPowerIndicatorHudController);

				ui.UpdateEquippedGearsHUDImage();

				// focus on gear holder
				CameraController camCtrl = cameraContainerController.activeController;

				ObjectViewController objectView = gearHolder.viewObject.GetComponent<ObjectViewController>();

				// Targets the view's context anchor raised by 2.5 units, or the entity position
				// when the view has no ObjectViewController.
				camCtrl.LookAtPosition = objectView != null ? objectView.ContextAnchor.position + new Vector3(0, 2.5f, 0) : gearHolder.GetPosition();
				camCtrl.LerpZoom(8.5f, 0.5f);
			}
			else
			{
				currGearHolder = null;
			}
		}

		/// <summary>
		/// Returns true only when the gear was equipped; EndDrag passes this on.
		/// </summary>
		bool TryEquipGearToHero(Vector3 touchPos, Entity gear)
		{
			if(gear != null && gear.hasGameObject)
			{
				Vector2 pos  = isoTransform.ScreenToCart(touchPos);

				Cell currCell = worldController.GetCell((int)pos.x, (int)pos.y);

				// Only occupants with both a game object and a gear holder qualify. The heroLevel
				// read below assumes such holders also have a hero level.
				if(currCell != null && !currCell.IsDead() && !currCell.IsEmpty() && currCell.GetOccupant().hasGameObject && currCell.GetOccupant().hasGearHolder)
				{
					Entity currGridOccuppant = currCell.GetOccupant();

					GearData gearData = dataProvider.GetGearData(gear.gameObject.id);

					if(gearData != null)
					{
						bool canEquip    = (gearData.minHeroLevel <= dataProvider.GetHeroLevelData(currGridOccuppant.heroLevel.experience).level) && currGridOccuppant.gearHolder.CanEquip(gearData.type);

						if(canEquip)
						{
							// The helper shows the upgrade popup and returns a gear id. That id is
							// spawned back onto the cell below, and null or empty spawns nothing.
							string returnGearId = Game.Scripts.HeroStatCalcHelpers.CalcAndShowGearUpgradePopup(currGridOccuppant, gearData, dataProvider, objectFactory, audioService);


							// Reopens the expanded UI for the hero so it shows the new gear.
							ShowEquippedGearHUD(currGridOccuppant);

							// The dragged gear is destroyed before the returned gear is spawned
							// into the same cell.
							DestroyGear(gear);

							SpawnGear(returnGearId, currCell, currGridOccuppant.GetPosition());
							totalPowerIndicatorHudController.RefreshTotalPower();
							// The save reports only through logs; true is returned whether or not
							// it succeeds.
							persistenceManager.SavePlayerCombatData(
								()=>
							{
								Debug.Log("Successfully updated combat data");
							},
							(GameBackendServiceException exeption) =>
							{
								Debug.LogError("Could not update combat data " + exeption.Message);
							}
						 );
							return true;

						}
						else
						{
							// Shown for any failed check, whether the level or the slot type was
							// the cause.
							objectFactory.ShowFloatingTextInWorld("Hero level too low", currGridOccuppant.GetPosition(), 2.0f, Color.white, 
								                                  65f, 100f,
								                                  LeanTweenType.linear, "floatingText",false);
						}
					}
				}
			}

			return false;
		}

		void DestroyGear(Entity gear)
		{
			objectFactory.DestroyGameEntity(gear);
		}

		/// <summary>
		/// Spawns one item through the action controller at the cell, passing the cell's current
		/// occupant along.
		/// </summary>
		void SpawnGear(string id, Cell cell, Vector3 pos)
		{
			if(!string.IsNullOrEmpty(id))
			{
				// create action data
				ActionData action  = new ActionData();

				action.resultCount 	= 1;
				action.resultId    	= id;
				action.type 		= ActionType.SPAWN;

				// spawn action
				actionController.HandleAction(action, cell, pos, cell.GetOccupant());
			}
		}

		void OpenHeroCard(Entity heroEntity)
		{
			// The hero entity and its uniqueId are set before the hero card opens.
			UIDataContext.instance.SetValue("game.ui.hero.id", heroEntity);
			UIDataContext.instance.SetValue("game.ui.hero.uniqueId", heroEntity.gameObject.uniqueId);

			draneDex.OpenPanelView("hero_card");

			contextUiController.DisableContextUI(heroEntity.transform);
		}

		/// <summary>
		/// Promotes the hero to the object of the same type one level higher, but only when every
		/// gear in its combat data's promotionReqGear is equipped.
		/// </summary>
		void IncreaseHeroPromotionLevel(Entity heroEntity)
		{

			ObjectDataVO currObject = dataProvider.GetObject(heroEntity.gameObject.id);

			ObjectDataVO newObject = dataProvider.GetObjectOfTypeAndLevel(currObject.objectType, currObject.level+1);

			CombatData heroCombat   = dataProvider.GetCombatData(heroEntity.hut.harvestersId);

			ObjectDataVO harvester  = dataProvider.GetObject(heroEntity.hut.harvestersId);

			// Find returns the first required gear the hero lacks, so null means none is missing.
			// With requirements [a, b] and only a equipped, it returns b and the check fails.
			bool hasAllRequiredGear = ( heroCombat.promotionReqGear.Find( (string gear) => { return !heroEntity.gearHolder.HasGear(gear); } ) == null );

			// Without a next-level object or with gear missing, nothing happens.
			if(hasAllRequiredGear && newObject != null)
			{
				List<string> gearIds = heroEntity.gearHolder.GetAllGearsId();
				// Stats and power are captured before the hero is replaced so the change can be
				// shown afterwards.
				var initialStats = dataProvider.CalculateHeroStats(harvester.objectType,
				                                                   heroEntity.heroLevel.experience,
				                                                   heroEntity.heroLevel.promotionLevel,
				                                                   heroEntity.heroLevel.starLevel,
				                                                   heroEntity.gearHolder.gearSlots.Select(g => g.gearId).ToList());

				var initialPower = dataProvider.GetHeroPower(harvester.objectType,
				                                                   heroEntity.heroLevel.experience,
				                                                   heroEntity.heroLevel.promotionLevel,
				                                                   heroEntity.heroLevel.starLevel,
				                                                            gearIds);

				// Experience, promotion and star level are kept because the spawned entity
				// replaces the hero.
				float heroExpereince = heroEntity.heroLevel.experience;
				int promotionLevel = heroEntity.heroLevel.promotionLevel;
				int starLevel = heroEntity.heroLevel.starLevel;

				// replace the promoted hero in the saved teams
				PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");

				// Team lists hold harvester ids; the old id is replaced in place with the new
				// object's hutHarvesterId, so team order is kept.
				bool isInTeam = playerData.teamHeroes.Contains(harvester.id);

				if(isInTeam)
				{
					int teamIndex = playerData.teamHeroes.IndexOf(harvester.id);
					playerData.teamHeroes[teamIndex] = newObject.hutHarvesterId;
					TeamSelectionPanelController.SaveTeam();
				}

				bool isInDungeonTeam = playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(harvester.id);

				if(isInDungeonTeam)
				{
					int dungeonTeamIndex = playerData.playerDungeonCampaignData.dungeonTeamHeroes.IndexOf(harvester.id);
					playerData.playerDungeonCampaignData.dungeonTeamHeroes[dungeonTeamIndex] = newObject.hutHarvesterId;
				}

				playerData.UpdateHeroIdForDungeonHp(harvester.id, newObject.hutHarvesterId);

				// create action data
				ActionData action  = new ActionData();

				action.resultId    	= newObject.id;
				action.resultCount 	= 1;
				action.destroyTrigger = true;
				action.type 		= ActionType.SPAWN;


				// Spawns the next-level object at the hero's cell with destroyTrigger set and the
				// hero passed as trigger. The first returned entity is taken as the promoted hero.
				List<Entity> gridObjects = actionController.HandleAction(action, heroEntity.grid.cell, heroEntity, null); // null instigator

				gridObjects[0].heroLevel.experience = heroExpereince;
				// Carried-over values, with promotion raised by one, so promotion 2 becomes 3.
				gridObjects[0].heroLevel.promotionLevel = promotionLevel + 1;
				gridObjects[0].heroLevel.starLevel = starLevel;

				var finalStats = dataProvider.CalculateHeroStats(harvester.objectType,
				                                                 gridObjects[0].heroLevel.experience,
				                                                 gridObjects[0].heroLevel.promotionLevel,
				                                                 gridObjects[0].heroLevel.starLevel,
				                                                 gridObjects[0].gearHolder.gearSlots.Select(g => g.gearId).ToList());

				var finalpower = dataProvider.GetHeroPower(harvester.objectType,
				                                                 gridObjects[0].heroLevel.experience,
				                                                           gridObjects[0].heroLevel.promotionLevel,
				                                                           gridObjects[0].heroLevel.starLevel,
				                                                           gearIds);


				// Shown only when positive, so power going from 1200 to 1350 displays a formatted
				// 150 and no gain shows an empty string.
				int diffpower = finalpower - initialPower;

				GameObject statsFxGo = objectFactory.CreateParticleFX("addedStats", gridObjects[0].GetPosition());

				statsFxGo.GetComponent<AddedStatFX>().DisplayStats("promotion",initialStats,
				                                           finalStats,diffpower > 0 ? MergeKingdomUtils.GetFormattedCeilingValue(diffpower): String.Empty,
				                                                                  true);
				totalPowerIndicatorHudController.RefreshTotalPower();
				// Tracked with the pre-promotion object type and the new promotion level.
				GameTracker.TrackHeroPromotion(currObject.objectType, gridObjects[0].heroLevel.promotionLevel);

				if(hasAllRequiredGear)
				{
					
					// Saves the updated combat data; both outcomes are only logged.
					persistenceManager.SavePlayerCombatData(
						()=>
					{
						Debug.Log("Successfully updated combat data");
					},
					(GameBackendServiceException exeption) =>
					{
						Debug.LogError("Could not update combat data " + exeption.Message);
					}
				 );
				}

			}

		}

		private void UpdateReplaceGearHUDImage(Entity gearHolder, CraftingType gearType)
		{
			if (gearHolder.hasGearHolder)
			{
				// Takes the slot matching the gear type. The caller has already found that slot
				// filled, so its gearId points to the equipped gear.
				GearSlot slot = gearHolder.gearHolder.gearSlots.Find(g => g.gearType == gearType);

				ObjectDataVO gearObject = dataProvider.GetObject(slot.gearId);

				// The image and level of the gear currently in the slot feed the replace context.
				UIDataContext.instance.SetValue("game.grid.gear.replace.image", gearObject.imagePath, false);

				UIDataContext.instance.SetValue("game.grid.gear.replace.level", gearObject.level, false);
			}
		}
	} 
}

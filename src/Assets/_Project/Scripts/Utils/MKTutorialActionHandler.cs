/*
 * Turns tutorial action identifiers into changes on game controllers, the camera, grid cell locks
 * and player data. Handle copies the step's pause value and optional camera zoom first, then
 * matches the whole identifier against fixed names in a switch, and afterwards splits it on dots
 * so prefixed forms such as "look_at.<id>" also take effect. Many actions share one pattern: find
 * the highest-level entity of a type or id, point the camera at it, lock every grid cell and
 * unlock only that entity's cell or cells. Private helpers pick the highest- or lowest-level
 * entity from an ECS entity array and set the lock flag on every cell.
 */
namespace BrataRen.MergeKingdom
{
	using System;
	using System.Collections.Generic;
	using Entitas;
	using BrataRen.Framework.GUI;
	using BrataRen.Framework.Services;
	using BrataRen.Framework.Tutorial;
	using MergeKingdom.Controllers;
	using MergeKingdom.Controllers.Grid;
	using MergeKingdom.Data;
	using MergeKingdom.UI.Controller;
	using UnityEngine;

	public class MKTutorialActionHandler:TutorialActionHandler {
		PersistenceManager persistance;
		GridController gridController;
		/// <summary>
		/// Found in the scene at construction, not injected; every camera action goes through its
		/// activeController, which is read on each call.
		/// </summary>
		CameraContainerController cameraContainerController;
		WorldController worldController;
		HarvestController harvestController;
		FeatherSpawnSystem featherSpawnSystem;
		GestureController gestureController;
		ActionController actionController;
		HealController healController;
		ObjectRecipeController objectRecipeController;
		RegionMapSlotController regionMapSlotController;
		SelectionPopupController selectionPopupController;
		FindOpponentDialogController findOpponentDialogController;
		BattleAIController battleAIController;
		BattleRewardPanelController battleRewardPanelController;
		CraftingPanelController craftingPanelController;
		DungeonCampaignPanelController dungeonCampaignPanelController;
		ShopPanelController shopPanelController;
		/// <summary>
		/// Both services are fetched from the service locator in the constructor, so they must be
		/// registered before this handler is built.
		/// </summary>
		DataProvider dataProvider;
		ObjectFactory objectFactory;


		/// <summary>
		/// Stores the injected controllers; the data provider, object factory and camera container
		/// are resolved here instead of being passed in.
		/// </summary>
		public MKTutorialActionHandler(PersistenceManager persistance,GridController gridController,
		                               WorldController worldController,HarvestController harvestController,FeatherSpawnSystem featherSpawnSystem,
		                               GestureController gestureController,HealController healController,ActionController actionController,ObjectRecipeController objectRecipeController,RegionMapSlotController regionMapSlotController,SelectionPopupController selectionPopupController,
		                               FindOpponentDialogController findOpponentDialogController,BattleRewardPanelController battleRewardPanelController,BattleAIController battleAIController,CraftingPanelController craftingPanelController, DungeonCampaignPanelController dungeonCampaignPanelController, ShopPanelController shopPanelController) {
			this.persistance=persistance;
			this.gridController=gridController;
			this.worldController=worldController;
			this.harvestController=harvestController;
			this.featherSpawnSystem=featherSpawnSystem;
			this.gestureController=gestureController;
			this.actionController=actionController;
			this.healController=healController;
			this.objectRecipeController=objectRecipeController;
			this.regionMapSlotController=regionMapSlotController;
			this.selectionPopupController=selectionPopupController;
			this.findOpponentDialogController=findOpponentDialogController;
			this.battleAIController=battleAIController;
			this.battleRewardPanelController=battleRewardPanelController;
			this.craftingPanelController=craftingPanelController;
			this.dungeonCampaignPanelController=dungeonCampaignPanelController;
			this.shopPanelController=shopPanelController;
			dataProvider=ServiceLocator.Instance.GetService<DataProvider>();
			objectFactory=ServiceLocator.Instance.GetService<ObjectFactory>();
			cameraContainerController=GameObject.FindObjectOfType<CameraContainerController>();
		}

		/// <summary>
		/// Runs a single tutorial action for the given step. A fixed name is handled by the switch
		/// and, having no dot, skips the prefix part; a dotted name matches no switch case and is
		/// handled only by the prefix part.
		/// </summary>
		public void Handle(string actionId,TutorialStep step) {

			TimeController.UnscaledTime=step.pause;
			// Zoom is applied only for a positive value, so 0 leaves the current zoom; the change
			// is lerped over 0.5.
			if(step.cameraZoom>0f) {
				cameraContainerController.activeController.LerpZoom(step.cameraZoom,0.5f);
			}
			switch(actionId) {
			
			// The && short-circuits, so nothing is removed while the world still has an empty
			// cell. With a full grid the lowest-level healed feather is removed, and only if no
			// such feather exists is the lowest-level phoenix tree removed.
			case "removeLowLevelPhoenixTree":
				if(worldController.GetRandomEmptyCell()==null&&!RemoveLowLevel(Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject),GameObjectType.FEATHER)) {
					RemoveLowLevel(Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject),GameObjectType.PHOENIX_TREE);
				}
				break;
			// Same removal order as above but without the empty-cell check, so one entity is
			// removed whenever a candidate exists.
			case "forceRemoveLowLevelPhoenixTree":
				if(!RemoveLowLevel(Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject),GameObjectType.FEATHER)) {
					RemoveLowLevel(Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject),GameObjectType.PHOENIX_TREE);
				}
				break;
			case "swichToGameUI":
				ServiceLocator.Instance.GetService<DraneDex>().ChangeState("game");
				break;
			// Locking the camera also turns off pinch gestures; unlockCamera restores both.
			case "lockCamera":
				cameraContainerController.activeController.Lock();
				gestureController.enablePinch=false;
				break;
			case "unlockCamera":
				cameraContainerController.activeController.Unlock();
				gestureController.enablePinch=true;
				break;
			case "lockPersistance":
				persistance.IsLocked=true;
				break;
			// Saves straight after unlocking so the data that changed while saving was locked is
			// written out.
			case "unlockPersistance":
				persistance.IsLocked=false;
				persistance.SavePlayerData();
				break;
			
			// The grid is locked first so that only these three cells, given as (row, column),
			// stay usable; reversing the order would re-lock them.
			case "activeFirstMerge3":
				SetGridLockStatus(true);
				gridController.GetCell(4,18).IsLocked=false;
				gridController.GetCell(5,18).IsLocked=false;
				gridController.GetCell(5,17).IsLocked=false;
				break;
			case "lockGrid":
				SetGridLockStatus(true);
				break;
			case "unlockGrid":
				SetGridLockStatus(false);
				break;
			case "disableAutonomousHarvesters":
				harvestController.enableAutonomousHarvesters=false;
				break;
			case "enableAutonomousHarvesters":
				harvestController.enableAutonomousHarvesters=true;
				break;
			// Unlocks first, then copies the step's position component by component into a new
			// Vector3.
			case "repositionCamera":
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=new Vector3(step.cameraPosition.x,step.cameraPosition.y,step.cameraPosition.z);
				break;
			// Uses the world controller's own lookup rather than GetHighLevelEntity; only the
			// tree's single cell is unlocked.
			case "lookHighLevelTree":
				Entity tree=worldController.GetHighestLevelHarvestable(GameObjectType.PHOENIX_TREE);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=tree.GetPosition();
				SetGridLockStatus(true);
				tree.grid.cell.IsLocked=false;
				break;
			// Checks each on-ground spawnable data entry of phoenix spirit type and looks for the
			// instance closest to the camera. The inner break leaves only the foreach, so the
			// first entry with an instance in the scene wins; the break after the loop ends the
			// case.
			case "lookSpiritCloseToCamera":
				List<ObjectDataVO> spawnableObjects=dataProvider.GetSpawnableObjects(SpawnType.ONGROUND);
				foreach(ObjectDataVO vo in spawnableObjects) {
					if(vo.objectType.Equals(GameObjectType.PHOENIX_SPIRIT)) {
						Entity entity=worldController.GetClosestEntityInScene(cameraContainerController.activeController.Camera.transform.position,vo.id);
						if(entity!=null) {
							cameraContainerController.activeController.Unlock();
							cameraContainerController.activeController.LookAtPosition=entity.GetPosition();
							SetGridLockStatus(true);
							entity.grid.cell.IsLocked=false;
							break;
						}
					}
				}
				break;
			// Spawns one feather, then centres on the first floating entity whose data type is
			// feather, in array order.
			case "lookFloatingFeather":
				featherSpawnSystem.ForceSpawnFeathers(1);
				Entity[] floatingEntiites=Pools.sharedInstance.game.GetEntities(GameMatcher.Floating);
				foreach(var fe in floatingEntiites) {
					ObjectDataVO vo=dataProvider.GetObject(fe.gameObject.id);
					if(vo.objectType.Equals(GameObjectType.FEATHER)) {
						cameraContainerController.activeController.Unlock();
						cameraContainerController.activeController.LookAtPosition=fe.GetPosition();
						break;
					}
				}
				break;
			// Takes the first entity with the Knight component whose data type is KNIGHT; no level
			// comparison is made.
			case "lookHighLevelHero":
				var knightsEntities=Pools.sharedInstance.game.GetEntities(GameMatcher.Knight);
				foreach(var knightEntity in knightsEntities) {
					ObjectDataVO vo=dataProvider.GetObject(knightEntity.gameObject.id);
					if(vo.objectType.Equals(GameObjectType.KNIGHT)) {
						cameraContainerController.activeController.Unlock();
						cameraContainerController.activeController.LookAtPosition=knightEntity.GetPosition();
						break;
					}
				}
				break;
			// With no empty cell the case ends and nothing is created. Otherwise a "dungeon_0"
			// entity is made and eased into the cell over 0.3 with a quadratic in-out curve before
			// the camera looks at it.
			case "createDungeon":
				Cell spawnCell=worldController.GetClosestEmptyCell();
				if(spawnCell==null) break;
				ObjectDataVO dungeonO=dataProvider.GetObject("dungeon_0");
				Entity dungeon=objectFactory.CreateGridEntity(dungeonO,null,false);
				worldController.SetEntityPosition(dungeon,spawnCell.row,spawnCell.column,null,false,Easing.Functions.QuadraticEaseInOut,0.3f);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=dungeon.GetPosition();
				break;
			case "lockHarvesterDrag":
				harvestController.lockDragOfHarvesters=true;
				break;
			case "unlockHarvesterDrag":
				harvestController.lockDragOfHarvesters=false;
				break;
			// The factory, action controller and heal controller each keep their own flag, so all
			// three are set together.
			case "lockDiscovery":
				objectFactory.lockDiscovery=true;
				actionController.lockDiscovery=true;
				healController.lockDiscovery=true;
				break;
			case "unlockDiscovery":
				objectFactory.lockDiscovery=false;
				actionController.lockDiscovery=false;
				healController.lockDiscovery=false;
				break;

			case "enableFeathers":
				featherSpawnSystem.lockSpawning=false;
				featherSpawnSystem.ForceSpawnFeathers(1);
				break;
			// Stops further spawning and destroys every entity matching the Floating component,
			// whatever its object type.
			case "disableFeathers":
				featherSpawnSystem.lockSpawning=true;
				Entity[] floatingFeathers=Pools.sharedInstance.game.GetEntities(GameMatcher.Floating);
				foreach(Entity floatingFeather in floatingFeathers) {
					objectFactory.DestroyGameEntity(floatingFeather,false);
				}
				break;
			// This and the following look cases search entities that have both Grid and GameObject
			// components and unlock only the entity's anchor cell.
			case "lookCastlePiece":
				Entity castlePieces=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.CASTLE_PIECE);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=castlePieces.GetPosition();
				SetGridLockStatus(true);
				castlePieces.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelHut":
				Entity hut=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.PEASANT_HUT);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=hut.GetPosition();
				SetGridLockStatus(true);
				hut.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelPineTree":
				Entity pineTree=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.PINE_TREE);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=pineTree.GetPosition();
				SetGridLockStatus(true);
				pineTree.grid.cell.IsLocked=false;
				break;
			case "lookAtHighLevelTrophy":
				Entity trophyEntity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.TROPHY);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=trophyEntity.GetPosition();
				SetGridLockStatus(true);
				trophyEntity.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelBrick":
				Entity brick=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.STONE_BRICK);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=brick.GetPosition();
				SetGridLockStatus(true);
				brick.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelStone":
				Entity stoneEntity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.STONE);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=stoneEntity.GetPosition();
				SetGridLockStatus(true);
				stoneEntity.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelStonePile":
				Entity stonePile=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.STONE_PILE);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=stonePile.GetPosition();
				SetGridLockStatus(true);
				stonePile.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelRuin":
				// Looks up by object id rather than by type.
				Entity ruin=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),"ruin_0");
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=ruin.GetPosition();
				SetGridLockStatus(true);
				ruin.grid.cell.IsLocked=false;
				break;
			case "lookHighLevelCoin":
				Entity coin=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.COIN);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=coin.GetPosition();
				SetGridLockStatus(true);
				coin.grid.cell.IsLocked=false;
				break;
			// Fixed camera target; resetCameraState uses a different position and also resets
			// zoom.
			case "goToDefaultCameraPos":
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=new Vector3(-4.7f,23.5f,-10f);
				break;
			case "disableHealingByDragging":
				healController.lockDrag=true;
				break;
			case "enableHealingByDragging":
				healController.lockDrag=false;
				break;

			// The search also requires the Recipe component, and all footprint cells are unlocked,
			// so a keep spanning several cells stays fully usable.
			case "lookHighLevelKeep":
				Entity keepEntity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject,GameMatcher.Recipe)),GameObjectType.KEEP);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=keepEntity.GetPosition();
				SetGridLockStatus(true);
				gridController.MarkAllFootprintCellsLockedForEntity(keepEntity,false);
				break;
			// Slower camera follow while in the tutorial: 3 here against 10 for the default.
			case "setTutorialCameraLerpAmount":
				cameraContainerController.activeController.lerpAmount=3f;
				break;
			case "setDefaultCameraLerpAmount":
				cameraContainerController.activeController.lerpAmount=10f;
				break;
			case "lockRecipeContextUI":
				objectRecipeController.lockRecipeContext=true;
				break;
			case "unlockRecipeContextUI":
				objectRecipeController.lockRecipeContext=false;
				break;

			// Sets the mock flag on the region map, battle reward panel and opponent dialog
			// together.
			case "mockRegionMap":
				regionMapSlotController.mockMap=true;
				battleRewardPanelController.mock=true;
				findOpponentDialogController.mock=true;
				break;
			case "lockHighLevelEmptyPlatform":
				Entity knightPlatform=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.EMPTY_KNIGHT_HUT);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=knightPlatform.GetPosition();
				SetGridLockStatus(true);
				knightPlatform.grid.cell.IsLocked=false;
				break;
			
			case "lookAtRewardChest":
				Entity rewardChest=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.CHEST);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=rewardChest.GetPosition();
				SetGridLockStatus(true);
				rewardChest.grid.cell.IsLocked=false;
				break;
			// Writes the flag into both the UI data context and the stored player data, then saves
			// so it survives a restart.
			case "enableOnlineHUD":
				UIDataContext.instance.SetValue("game.ui.onlineHUD.enable",true);
				ServiceLocator.Instance.GetService<DataProvider>().GetData<PlayerData>("playerData").enableOnlineHUD=true;
				persistance.SavePlayerData();
				break;
			case "lookAtHighLevelStump":
				Entity stumpEntity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),GameObjectType.STUMP);
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=stumpEntity.GetPosition();
				SetGridLockStatus(true);
				stumpEntity.grid.cell.IsLocked=false;
				break;
			case "lookAtDiscoveryJournal":
				Entity journalEntity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),"discovery_journal");
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=journalEntity.GetPosition();
				SetGridLockStatus(true);
				journalEntity.grid.cell.IsLocked=false;
				break;
			case "closeSelectionPanel":
				selectionPopupController.CloseSelectionPopup();
				break;

			case "disableBattleAI":
				battleAIController.enableAI=false;
				break;
			case "enableBattleAI":
				battleAIController.enableAI=true;
				break;

			case "disableCraftingTabs":
				craftingPanelController.SetTabsInteractable(false);
				break;
			// Clears the gear filter set by focusOnCraftingItemTutorial before making the tabs
			// usable again.
			case "enableCraftingTabs":
				craftingPanelController.SetGearIdFilter(string.Empty);
				craftingPanelController.SetTabsInteractable(true);
				break;
			// Grants 5 wood pile resources and 5 soft currency; the false flag is passed through
			// to AddSoftCurrency.
			case "giveResourcesForCrafting":
				dataProvider.AddResourceOfType(GameObjectType.WOOD_PILE,5);
				dataProvider.AddSoftCurrency(5d,false);
				break;
			case "enableCrafting":
				craftingPanelController.SetCraftingEnabled(true);
				break;
			case "disableCrafting":
				craftingPanelController.SetCraftingEnabled(false);
				break;
			case "enableCraftingCancel":
				craftingPanelController.SetCanCancelCraftingEnabled(true);
				break;
			case "disableCraftingCancel":
				craftingPanelController.SetCanCancelCraftingEnabled(false);
				break;
			case "enableCraftingSpeedup":
				craftingPanelController.SetCanSpeedUpCraftingGems(true);
				break;
			case "disableCraftingSpeedup":
				craftingPanelController.SetCanSpeedUpCraftingGems(false);
				break;
			case "focusOnCraftingItemTutorial":
				craftingPanelController.SetGearIdFilter("shield_0_tutorial");
				break;
			case "enableDungeonLineup":
				dungeonCampaignPanelController.enableTeamLineup=true;
				break;
			case "disableDungeonLineup":
				dungeonCampaignPanelController.enableTeamLineup=false;
				break;
			// Unlocks, moves to a fixed position and lerps zoom to 7.5 over 0.5.
			case "resetCameraState":
				cameraContainerController.activeController.Unlock();
				cameraContainerController.activeController.LookAtPosition=new Vector3(-5.8f,24.3f,-10f);
				cameraContainerController.activeController.LerpZoom(7.5f,0.5f);
				break;
			case "disableLevelUpPanel":
				actionController.lockLevelUpPanel=true;
				break;
			case "enableLevelUpPanel":
				actionController.lockLevelUpPanel=false;
				break;
			}
			// Example: "look_at.ruin_0" splits into ["look_at", "ruin_0"]. Only the first two
			// parts are read, so "a.b.c" acts on "b", and a name without a dot gives one part and
			// skips this block.
			String[] actionParts=actionId.Split(new char[] { '.' });
			if(actionParts.Length>1) {
				if(string.Equals(actionParts[0],"force_spawn")) {
					// Prefers the closest empty cell and falls back to the tutorial variant when
					// none is found; positioning uses SetEntityPosition's other overload with only
					// row and column.
					Cell cellSmall=worldController.GetClosestEmptyCell();
					Cell cell=(cellSmall==null)?worldController.GetClosestEmptyCellTutorial():cellSmall;
					ObjectDataVO vo=dataProvider.GetObject(actionParts[1]);
					Entity dungeon=objectFactory.CreateGridEntity(vo,null,false);
					worldController.SetEntityPosition(dungeon,cell.row,cell.column);

				} else if(string.Equals(actionParts[0],"look_at")) {
					Entity entity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),actionParts[1]);
					if(entity==null) return;
					cameraContainerController.activeController.Unlock();
					cameraContainerController.activeController.LookAtPosition=entity.GetPosition();
					SetGridLockStatus(true);
					List<Cell> cells=gridController.GetAllCellsInEntityFootprint(entity);
					foreach(Cell cell in cells) {
						cell.IsLocked=false;
					}
				} else if(string.Equals(actionParts[0],"look_at_type")) {
					GameObjectType type=(GameObjectType)Enum.Parse(typeof(GameObjectType),actionParts[1]);
					Entity entity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),type);
					if(entity!=null) {
						cameraContainerController.activeController.Unlock();
						cameraContainerController.activeController.LookAtPosition=entity.GetPosition();
						SetGridLockStatus(true);
						entity.grid.cell.IsLocked=false;
					}
				} else if(string.Equals(actionParts[0],"unlock_type")) {
					GameObjectType type=(GameObjectType)Enum.Parse(typeof(GameObjectType),actionParts[1]);
					Entity entity=GetHighLevelEntity(Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid,GameMatcher.GameObject)),type);
					if(entity==null) return;
					List<Cell> cells=gridController.GetAllCellsInEntityFootprintByCell(entity.grid.cell);
					foreach(Cell cell in cells) {
						cell.IsLocked=false;
					}
					entity.grid.cell.IsLocked=false;
				} else if(string.Equals(actionParts[0],"open_panel")) {
					ServiceLocator.Instance.GetService<DraneDex>().OpenPanelView(actionParts[1]);
				} else if(string.Equals(actionParts[0],"enable_value_of_child_path")) {
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","openContainer",true);
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","deploy",true);
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","info",true);
				} else if(string.Equals(actionParts[0],"disable_value_of_child_path")) {
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","openContainer",false);
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","deploy",false);
					UIDataContext.instance.SetValueForAllChildPaths("game.ui.wheel.playerUnits.item_list","info",false);
				} else if(string.Equals(actionParts[0],"force_complete_tutorial")) {
					TutorialSystem.CompleteTutorial(actionParts[1]);
				} else if(string.Equals(actionParts[0],"set_shop_tab")) {
					ShopItemCategory category=(ShopItemCategory)Enum.Parse(typeof(ShopItemCategory),actionParts[1],true);
					shopPanelController.ToggleGroupType(category);
				}
			}
			return;
			

		}

		/// <summary>
		/// Returns the live entity of the given type whose data-provider level is highest, or null
		/// if none. A later entity replaces the current one only with a strictly greater level, so
		/// for levels 2, 5, 5 the first level-5 entity is kept; entities with no cell or a dead
		/// cell are skipped.
		/// </summary>
		Entity GetHighLevelEntity(Entity[] pool,GameObjectType type) {
			Entity highest=null;
			int highestLevel=-1;
			foreach(Entity entity in pool) {
				ObjectDataVO vo=dataProvider.GetObject(entity.gameObject.id);
				int level=vo.level;
				if(vo.objectType.Equals(type)&&entity.grid.cell!=null&&!entity.grid.cell.IsDead()) {
					if(highest==null||highestLevel<level) {
						highest=entity;
						highestLevel=level;
					}
				}

			}
			return highest;
		}
		/// <summary>
		/// Same selection as the type overload, but candidates are filtered on the exact object id
		/// first; ties again keep the earlier entity.
		/// </summary>
		Entity GetHighLevelEntity(Entity[] pool,String id) {
			Entity highest=null;
			int highestLevel=-1;
			foreach(Entity entity in pool) {
				if(entity.gameObject.id.Equals(id)) {
					ObjectDataVO vo=dataProvider.GetObject(entity.gameObject.id);
					int level=vo.level;
					if(entity.grid.cell!=null&&!entity.grid.cell.IsDead()) {
						if(highest==null||highestLevel<level) {
							highest=entity;
							highestLevel=level;
						}
					}
				}
			}
			return highest;
		}

		/// <summary>
		/// Destroys at most one entity: the lowest-level one of the type that has a grid, a live
		/// cell and the healed flag. Type and level come from the entity's own component, not the
		/// data provider. For levels 3, 1, 1 the first level-1 entity goes. Returns whether one was
		/// destroyed.
		/// </summary>
		bool RemoveLowLevel(Entity[] pool, GameObjectType type) {
			Entity lowest=null;
			int lowestLevel=-1;
			bool found=false;
			foreach(var entity in pool) {				
				if(entity.gameObject.type.Equals(type)&&entity.hasGrid&&entity.grid.cell!=null&&!entity.grid.cell.IsDead()&&entity.isEntityIsHealed) {
					if(lowest==null||lowestLevel>entity.gameObject.level) {
						lowest=entity;
						lowestLevel=entity.gameObject.level;
						found=true;
					}
				}
			}
			if(lowest!=null) {
				objectFactory.DestroyGameEntity(lowest,false);
			}
			return found;
		}

		/// <summary>
		/// Sets the same lock state on every cell of the rows by columns grid; callers lock
		/// everything this way and then unlock selected cells.
		/// </summary>
		void SetGridLockStatus(bool status) {
			for(int column=0;column<gridController.columns;column++) {
				for(int row=0;row<gridController.rows;row++) {
					gridController.GetCell(row,column).IsLocked=status;
				}
			}
		}

	}
}

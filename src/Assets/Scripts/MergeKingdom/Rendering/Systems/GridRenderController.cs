/*
 * Builds and maintains the on-screen grid as an Entitas system. Initialize reads the saved player
 * state from the persistence manager, creates a tile controller for each non-void cell, and spawns
 * map objects, knights, loot, clouds, missions, coin bags and harvesters. It then sorts render
 * order and applies expansion-piece footprint overrides. Every Execute re-sorts sprites on dirty
 * cells and free-moving units, applies dirty cloud and object visibility, and clears the grid
 * controller's dirty cells. TearDown locks the cells, destroys entities and tile GameObjects,
 * empties the factory pools and unlocks the cells. Tile controllers live in one list that every
 * lookup scans, and the footprint methods choose each tile's look through GetTileDataForCell.
 */
using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Rendering
{
    public class GridRenderController : IInitializeSystem, IExecuteSystem, ITearDownSystem
    {
        public const int LAYER_0_RENDER_ORDER_START = 0;
        /// <summary>
        /// Object sprites are sorted at this value minus the cell's render order, while SortTiles
        /// numbers tiles from 0 upward, so objects draw above tiles as long as the tile count and
        /// cell render orders stay below this gap.
        /// </summary>
        public const int LAYER_1_RENDER_ORDER_START = 10000;

        private GridController gridController;
        private ContextUIController contextUIController;
        private DataProvider dataProvider;
        private ObjectFactory objectFactory;
        private WorldController worldController;
        private IsoTransform isoTransform;
        private GameConfig gameConfig;

        /// <summary>
        /// Set to true while DoRevealFootprintAnimation runs and back to false when it finishes.
        /// Callers can read it to see whether a reveal is in progress.
        /// </summary>
        public bool isAnimatingReveal { get; set; }

        /// <summary>
        /// This is not set in the constructor, so it must be assigned before Initialize.
        /// CreateObjectLayer (pedestals) and CheckOrphanedHutObjects call HandleAction on it during
        /// startup.
        /// </summary>
        public ActionController actionController;

        public int[,] neighbours = new int[,]
        {
            {1,1,1},
            {1,0,1},
            {1,1,1},
        };

        /// <summary>
        /// The saved-state lists below stay null until Initialize fills them from the persistence
        /// manager. The Create* methods iterate them.
        /// </summary>
        private List<PlayerMapObject> playerMapObjects;
        /// <summary>
        /// A reusable buffer that GetAllNeighbourCells clears and returns, so every caller gets the
        /// same list instance and the next call overwrites it.
        /// </summary>
        private List<Cell> neighbourCells = new List<Cell>();
        private List<PlayerCellData> playerCellDatas;
        private List<PlayerHarvesterObject> playerHarvesterObjects;
        private List<PlayerKnightObject> playerKnightObjects;
        private List<PlayerLootContainer> playerLootContainers;
        private List<PlayerCloudObject> playerCloudObjects;
        private List<PlayerMissionObject> playerMissionObjects;
        private List<PlayerCoinBagObject> playerCoinBagObjects;
        private PersistenceManager persistenceManager;
        private List<Cell> sortedCells;
        /// <summary>
        /// Holds one CellController per non-void cell, created in InitRenderGrid. SortTiles
        /// reorders it by screen height. Every lookup scans it linearly, so a lookup is O(tile
        /// count).
        /// </summary>
        private List<CellController> tileObjects = new List<CellController>();

        /// <summary>
        /// All services are pulled from the ServiceLocator here, so they must be registered before
        /// this system is built. Game config is loaded once under the "game_config" key.
        /// </summary>
        public GridRenderController(GridController controller, ContextUIController contextUIController, WorldController worldController)
        {
            gridController = controller;
            this.contextUIController = contextUIController;
            this.worldController = worldController;
            persistenceManager = ServiceLocator.Instance.GetService<PersistenceManager>();

            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            gameConfig = dataProvider.GetData<GameConfig>("game_config");
        }

        /// <summary>
        /// The saved lists are cached before InitRenderGrid because every creation step reads them,
        /// and they are not re-read later.
        /// </summary>
        public void Initialize()
        {
            playerMapObjects = persistenceManager.GetPlayerMapObjects();
            playerCellDatas = persistenceManager.GetPlayerCellData();
            playerHarvesterObjects = persistenceManager.GetPlayerHarvesterObjects();
            playerKnightObjects = persistenceManager.GetPlayerKnightObjects();
            playerLootContainers = persistenceManager.GetPlayerLootContainers();
            playerCloudObjects = persistenceManager.GetPlayerCloudObjects();
            playerMissionObjects = persistenceManager.GetPlayerMissionObjects();
            playerCoinBagObjects = persistenceManager.GetPlayerCoinBagObjects();

            InitRenderGrid();
        }

        /// <summary>
        /// The order here matters. Saved cell state is applied before each tile controller is
        /// created, because the tile visual comes from the cell's typeId and deadHP. Map objects
        /// (huts included) are created before knights and harvesters, which find their home hut by
        /// unique id. Sorting and footprint overrides run only once everything exists. The orphan
        /// check runs last, so hut unit counts already include the restored knights.
        /// </summary>
        private void InitRenderGrid()
        {

            //Create objects and place everything in world
            //First empty cells
            for (int row = 0; row < gridController.rows; ++row)
            {
                for (int col = 0; col < gridController.columns; ++col)
                {
                    Cell cell = gridController.GetCell(row, col);
                    SetCellStateFromPlayerData(cell);
                    // Void cells get no CellController, so later lookups by their coordinates
                    // return null.
                    if (!cell.IsVoidCell())
                    {
                        CreateCellController(cell);
                        UpdateCellControllerForCell(cell);
                    }
                }
            }
            CreateObjectLayer();
            CreateKnightObjects();
            CreateLootContainers();
            CreatePlayerCloudObjects();
            CreatePlayerMissionObjects();
            CreatePlayerCoinBagObjects();
            CreateHarvesterObjects();

            //Sort the things
            SortTiles();
            // Clouds are sorted once here; after startup only units and dirty cells are re-sorted
            // each frame in SortLayer.
            SortClouds();
            // Applies expansion-piece footprint overrides to neighbours now that every footprint
            // entity has been placed.
            RefreshAllFootprintStatusForAllEntities();

            CheckOrphanedHutObjects();
        }

        /// <summary>
        /// Tweens are cancelled first so that none keep driving objects that are about to be
        /// destroyed. Every cell is locked for the duration and unlocked at the end. Moving units
        /// and clouds go before map objects, and tile GameObjects before the factory pools are
        /// emptied.
        /// </summary>
        public void TearDown()
        {
            LeanTween.cancelAll();
            SetGridLock(true);

            DestroyHarvesters();
            DestroyKnights();
            DestroyCloudObjects();
            DestroyAllMapObjects();
            DestroyLootBubbles();
            DestroyAllCellObjects();
            objectFactory.NukeAllPools();

            SetGridLock(false);
        }

        /// <summary>
        /// Walks every grid position and sets IsLocked. GetCell is assumed non-null for each
        /// in-range coordinate.
        /// </summary>
        private void SetGridLock(bool isLocked)
        {
            for (int row = 0; row < gridController.rows; ++row)
            {
                for (int col = 0; col < gridController.columns; ++col)
                {
                    Cell cell = gridController.GetCell(row, col);
                    cell.IsLocked = isLocked;
                }
            }
        }

        private void DestroyCloudObjects()
        {
            // get a copy of the list since we'll be modifying it
            List<Entity> cloudEntities = new List<Entity>(Pools.sharedInstance.game.GetGroup(GameMatcher.Cloud).GetEntities());
            foreach (Entity cloud in cloudEntities)
            {
                objectFactory.DestroyGameEntity(cloud, true);
            }
        }

        private void DestroyLootBubbles()
        {
            // get a copy of the list since we'll be modifying it
            List<Entity> lootBubbleEntities = new List<Entity>(Pools.sharedInstance.game.GetGroup(GameMatcher.LootContainer).GetEntities());
            foreach(Entity lootBubble in lootBubbleEntities)
            {
                objectFactory.DestroyGameEntity(lootBubble, true);
            }
        }

        private void DestroyKnights()
        {
            // get a copy of the list since we'll be modifying it
            List<Entity> knightEntities = new List<Entity>(Pools.sharedInstance.game.GetGroup(GameMatcher.Knight).GetEntities());
            foreach (Entity knight in knightEntities)
            {
                objectFactory.DestroyGameEntity(knight, true);
            }
        }

        private void DestroyHarvesters()
        {
            // get a copy of the list since we'll be modifying it
            List<Entity> harvesterEntities = new List<Entity>(Pools.sharedInstance.game.GetGroup(GameMatcher.Harvester).GetEntities());
            foreach (Entity harvester in harvesterEntities)
            {
                objectFactory.DestroyGameEntity(harvester, true);
            }
        }

        /// <summary>
        /// Grid entities are destroyed through the factory with the single-argument overload,
        /// unlike the other Destroy* helpers, which pass true.
        /// </summary>
        private void DestroyAllMapObjects()
        {
            // get a copy of the list since we'll be modifying it
            List<Entity> gridEntities = new List<Entity>(Pools.sharedInstance.game.GetGroup(GameMatcher.Grid).GetEntities());
            foreach (Entity entity in gridEntities)
            {
                objectFactory.DestroyGameEntity(entity);
            }

            // Since all map objects are grid entities, this is just a safeguard for
            // any occupant cells that are relaying on data from
            // PlayerData.playerMapObjects. This will clear out any map object that
            // isn't in the Grid group
            for (int row = 0; row < gridController.rows; ++row)
            {
                for (int col = 0; col < gridController.columns; ++col)
                {
                    Cell cell = gridController.GetCell(row, col);
                    if (cell != null && !cell.IsEmpty())
                    {
                        objectFactory.DestroyGameEntity(cell.GetOccupant());
                    }
                }
            }

        }

        /// <summary>
        /// Tiles are matched to cells by reference, so void cells (no controller) are skipped.
        /// Clearing the list afterwards makes every later GetCellController call return null until
        /// the grid is rebuilt.
        /// </summary>
        private void DestroyAllCellObjects()
        {
            for (int row = 0; row < gridController.rows; ++row)
            {
                for(int col = 0; col < gridController.columns; ++col)
                {
                    Cell cell = gridController.GetCell(row, col);
                    CellController cellController = GetCellControllerForCell(cell);
                    if (cellController != null && cellController.gameObject != null)
                    {
                        GameObject.Destroy(cellController.gameObject);
                    }
                }
            }
            // Without this, the list would keep references to destroyed controllers.
            tileObjects.Clear();
        }

        /// <summary>
        /// Finds this cell's saved record with a linear search, so startup costs rows × columns ×
        /// record count. A cell with no saved record keeps whatever state it already had.
        /// </summary>
        private void SetCellStateFromPlayerData(Cell targetCell)
        {
            PlayerCellData data = playerCellDatas.Find(o => o.row == targetCell.row && o.column == targetCell.column);
            if (data != null)
            {
                // deadHP is restored first because the typeId recalculation below depends on it.
                targetCell.SetDeadHP(data.deadHP);

                // legacy point, maps created before deadHP was implemented will not
                // have it stored on persistence, so we recalculate it
                // after this, cell.typeId is updated periodically on CellUpdateController.cs
                targetCell.typeId = data.typeId;
                // Only non-void cells have their saved typeId replaced by the tile mapped from
                // deadHP, so the saved typeId stands only for void cells.
                if (!targetCell.IsVoidCell())
                {
                    targetCell.typeId = dataProvider.GetTileDataForDeadHP(targetCell.deadHP).id;
                }
            }
        }

        /// <summary>
        /// Changes only the data and saves it. The cell stays marked healing and locked until
        /// HealCellVisually clears both flags and refreshes the visuals, so the two calls are meant
        /// to be paired.
        /// </summary>
        public void HealCell(Cell targetCell, float healAmount)
        {
            targetCell.Heal(healAmount);
            targetCell.isHealing = true;
            targetCell.IsLocked = true;
            persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Convenience overload that resolves the cell by coordinates and defers to the Cell
        /// overload.
        /// </summary>
        public void UpdateCellControllerForCell(int row, int col)
        {
            UpdateCellControllerForCell(gridController.GetCell(row, col));
        }

        /// <summary>
        /// The cell must own a tile controller (be non-void), and its tile data needs at least one
        /// state variant. With zero variants the clamp in GetCheckboardVariantIndex yields -1 as
        /// the index.
        /// </summary>
        public void UpdateCellControllerForCell(Cell cell)
        {
            CellController ctrl = GetCellController(cell);
            TileDataVO tileData = GetTileDataForCell(cell);

            // For a two-variant tile, (0,0) gets variant 0 and (0,1) gets variant 1, which gives
            // the alternating checkerboard.
            int index = GetCheckboardVariantIndex(cell.row, cell.column, tileData.stateVariant.Count);

            ctrl.SetCellState(tileData.stateVariant[index]);
        }

        /// <summary>
        /// The factory gets the column count along with the cell. The back-reference to the owner
        /// cell is what every lookup in tileObjects matches on.
        /// </summary>
        private void CreateCellController(Cell cell)
        {
            CellController cellController = objectFactory.CreateTile(cell, gridController.columns);
            cellController.ownerCell = cell;
            tileObjects.Add(cellController);
        }

        /// <summary>
        /// Matches by cell reference, unlike GetCellController, which matches by row and column.
        /// </summary>
        private CellController GetCellControllerForCell(Cell cell)
        {
            return tileObjects.Find(o => o.ownerCell == cell);
        }

        /// <summary>
        /// Re-derives typeId from the current deadHP, clears the healing and lock flags set by
        /// HealCell, and repaints the tile and the occupant's colour. All tiles are re-sorted. Then
        /// the HP bar shows, and the heal sound plays only if the cell is still not fully healed
        /// out of its dead state.
        /// </summary>
        public void HealCellVisually(Cell targetCell, float healAmount)
        {
            targetCell.typeId = dataProvider.GetTileDataForDeadHP(targetCell.deadHP).id;
            targetCell.isHealing = false;
            targetCell.IsLocked = false;

            // update cell mesh
            UpdateCellControllerForCell(targetCell);
            UpdateEntityColorOnCell(targetCell);
            SortTiles();

            ShowHPBar(targetCell, healAmount);

            // play raise ground sound if land still has HP
            if (!targetCell.IsDead())
            {
                actionController.HandleAction(dataProvider.GetTileData(targetCell.typeId).onHealAudioAction, targetCell, isoTransform.CartToIsoCenter(targetCell.row, targetCell.column));
            }
        }

        /// <summary>
        /// The bar appears only while some dead HP remains, so a fully healed cell (deadHP 0) shows
        /// no popup.
        /// </summary>
        public void ShowHPBar(Cell targetCell, float healAmount)
        {
            // create healed popup
            if (targetCell.deadHP > 0)
            {
                // show the cell fill bars and sets it to current value
                FillBarContextUI fillBar = contextUIController.AssignContextUI<FillBarContextUI>("deadLandHp", GetCellController(targetCell).transform);

                // The maximum is the tile's dead HP from level data index 0 at this position, so
                // the bar shows current over starting HP; for example, 30 of 120 fills a quarter.
                float maxHPForTile = dataProvider.GetTileDeadHPFromLevelData(0, targetCell.row, targetCell.column);
                fillBar.SetFill(targetCell.deadHP, maxHPForTile);
                // Auto-hides after two seconds.
                fillBar.DisableAfter(2f);
            }
        }

        /// <summary>
        /// Restores each saved map object whose data id is still known. Records with an empty
        /// dupeObjectId become normal grid entities and the rest become dupe entities. An entity
        /// whose saved cell lies outside the grid is still created but is neither positioned nor
        /// painted.
        /// </summary>
        private void CreateObjectLayer()
        {
            foreach (PlayerMapObject mapObjData in playerMapObjects)
            {
                ObjectDataVO objData = dataProvider.GetObject(mapObjData.id);
                if (objData != null)
                {
                    Entity objEntity = String.IsNullOrEmpty(mapObjData.dupeObjectId) ?
                        objectFactory.CreateGridEntity(objData, mapObjData) :
                        objectFactory.CreateGridDupeEntity(objData, mapObjData);

                    Cell mapObjCell = gridController.GetCell(mapObjData.row, mapObjData.col);
                    if (mapObjCell != null)
                    {
                        worldController.SetEntityPosition(objEntity, mapObjCell.row, mapObjCell.column, objEntity, false, Easing.Functions.QuadraticEaseInOut, 0.3f);

                        // footprint updates for expansion pieces
                        if (objEntity.footprint.footprint.expansionPiece)
                        {
                            gridController.UpdateExpansionPieceFootprint(objEntity);
                            SetGridCellRenderWithEntityFootprint(objEntity, true);
                        }

                        // On a dead cell, the timed action is turned on unless the object's data
                        // disables its timeout at start.
                        if (mapObjCell.IsDead() && objEntity.hasTimedAction)
                        {
                            objEntity.timedAction.enabled = !objData.disableTimeoutOnStart;
                        }

                        // Repaints the whole highest-priority footprint covering this cell, not
                        // just this one cell.
                        SetGridCellRenderForFootprintAtLocation(mapObjCell.row, mapObjCell.column, true);
                        UpdateEntityColorOnCell(mapObjCell);

                        // Marks the entity healed only when every cell in its footprint is healed.
                        if (gridController.AreAllCellsInEntityFootprintHealed(objEntity))
                        {
                            objEntity.isEntityIsHealed = true;
                        }

                        // Tutorial events fire only for these building types, and only when the
                        // building's cell is alive. The chain is exclusive, so each object sends
                        // at most one group of events.
                        if (objData.objectType == GameObjectType.PEASANT_HUT && !mapObjCell.IsDead())
                        {
                            TutorialSystem.Notify(dataProvider.GetData<TutorialEvents>("tutorial_events").unlockFirstHut);
                        }
                        else if (objData.objectType == GameObjectType.KNIGHT_HUT && !mapObjCell.IsDead())
                        {
                            TutorialSystem.Notify(dataProvider.GetData<TutorialEvents>("tutorial_events").heroTutorial);
                        }
                        else if (objData.objectType == GameObjectType.KEEP && !mapObjCell.IsDead())
                        {
                            TutorialSystem.Notify("healed_keep_0");
                        }
                        else if (objData.objectType == GameObjectType.TREASURY && !mapObjCell.IsDead())
                        {
                            TutorialSystem.Notify("healed_treasury_building_0");
                            TutorialSystem.Notify("healed_treasury_building_1");
                        }

                        // if this is a pedestal, has reached max, and has an action, call execute action
                        if (objEntity.hasHeroPedestal && objEntity.heroPedestal.HasReachedMax())
                        {
                            actionController.HandleAction(objData.actionOnPedestalFilled, mapObjCell, objEntity.GetPosition(), objEntity);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Restores each saved harvester at its saved world position. Unlike knights, a harvester
        /// is created even when its home hut lookup returns null.
        /// </summary>
        private void CreateHarvesterObjects()
        {
            foreach (PlayerHarvesterObject harvesterObject in playerHarvesterObjects)
            {
                ObjectDataVO harvesterData = dataProvider.GetObject(harvesterObject.id);
                if (harvesterData != null)
                {
                    Entity homeHutEntity = worldController.GetGridEntityByUniqueIdFast(harvesterObject.homeUniqueId, true);
                    Entity harvesterEntity = objectFactory.CreateHarvesterEntity(harvesterData, null, homeHutEntity);
                    harvesterEntity.SetPosition(new Vector3(harvesterObject.worldPos.x,
                        harvesterObject.worldPos.y,
                        harvesterObject.worldPos.z));
                    harvesterEntity.harvester.hutUniqueId = harvesterObject.homeUniqueId;
                    // A saved targetUniqueId of -1 means no target, so the harvester keeps no
                    // target and no tween destination.
                    if (harvesterObject.targetUniqueId != -1)
                    {
                        harvesterEntity.harvester.target = worldController.GetGridEntityByUniqueIdFast(harvesterObject.targetUniqueId, true);
                        harvesterEntity.tween.targetPosition = harvesterEntity.harvester.target.GetPosition();
                        if (harvesterEntity.harvester.target.hasHarvestable)
                        {
                            // Re-registers this harvester on the target's harvestable component so
                            // the target knows it is claimed again.
                            harvesterEntity.harvester.target.harvestable.Assign(harvesterEntity);
                        }
                    }
                    // A null saved state falls back to "Idle".
                    harvesterEntity.state.stateMachine.SetState(harvesterObject.currState ?? "Idle");
                }
            }
        }

        /// <summary>
        /// A knight is restored only when its home hut can be found. The hut's harvestersId is set
        /// to the knight's data id before the knight is assigned to it.
        /// </summary>
        private void CreateKnightObjects()
        {
            foreach(PlayerKnightObject knightObject in playerKnightObjects)
            {
                ObjectDataVO knightData = dataProvider.GetObject(knightObject.id);
                if(knightData != null)
                {
                    Entity homeHutEntity = worldController.GetGridEntityByUniqueIdFast(knightObject.homeUniqueId, true);
                    if (homeHutEntity != null)
                    {
                        Entity knightEntity = objectFactory.CreateKnightEntity(knightData, knightObject, homeHutEntity);
                        knightEntity.SetPosition(new Vector3(knightObject.worldPos.x,
                            knightObject.worldPos.y,
                            knightObject.worldPos.z));
                        knightEntity.state.stateMachine.SetState(knightObject.currState ?? "Idle");
                        homeHutEntity.hut.harvestersId = knightData.id; // set harvester of this hut
                        homeHutEntity.hut.Assign(knightEntity);
                    }
                }
            }

            // if player has at least one hero, fire hero in the hole tutorial event
            if (playerKnightObjects.Count > 0)
            {
                TutorialSystem.Notify("hero_unlock_tutorial");
            }
        }

        /// <summary>
        /// Runs the spawn action from the hut's object data for every hut with no assigned units,
        /// passing the hut as both entity arguments. It relies on knights having been assigned in
        /// CreateKnightObjects first.
        /// </summary>
        private void CheckOrphanedHutObjects()
        {
            Entity[] hutEntities = worldController.GetAllHutObjects(true);
            foreach(Entity hut in hutEntities)
            {
                if (hut.hut.HarvestersCount() <= 0)
                {
                    ObjectDataVO hutData = dataProvider.GetObject(hut.gameObject.id);
                    actionController.HandleAction(hutData.actionOnSpawn, hut.cell, hut.GetPosition(), hut, hut);
                }
            }
        }

        /// <summary>
        /// Loot containers are placed only by their saved world position, not tied to a grid cell
        /// here.
        /// </summary>
        private void CreateLootContainers()
        {
            foreach(PlayerLootContainer lootContainer in playerLootContainers)
            {
                ObjectDataVO lootData = dataProvider.GetObject(lootContainer.id);
                if (lootData != null)
                {
                    Entity lootEntity = objectFactory.CreateLootBubbleEntity(lootData, lootContainer);
                    lootEntity.SetPosition(new Vector3(lootContainer.worldPos.x,
                        lootContainer.worldPos.y,
                        lootContainer.worldPos.z));
                }
            }
        }

        /// <summary>
        /// Clouds are placed at the iso centre of their saved cell. Clouds whose cell lies outside
        /// the grid or whose data id is unknown are skipped.
        /// </summary>
        private void CreatePlayerCloudObjects()
        {
            foreach (PlayerCloudObject cloudObj in playerCloudObjects)
            {
                ObjectDataVO objData = dataProvider.GetObject(cloudObj.id);
                if(objData != null)
                {
                    Cell foundCell = gridController.GetCell(cloudObj.row, cloudObj.col);
                    if(foundCell != null)
                    {
                        Entity cloudEntity = objectFactory.CreateCloudObject(objData, foundCell, cloudObj);
                        cloudEntity.SetPosition((Vector3)isoTransform.CartToIsoCenter(foundCell.row, foundCell.column));
                    }
                }
            }
        }

        /// <summary>
        /// Creates one mission entity per saved mission with known mission data. No positioning is
        /// done here.
        /// </summary>
        private void CreatePlayerMissionObjects()
        {
            foreach(PlayerMissionObject playerMission in playerMissionObjects)
            {
                MissionDataVO missionData = dataProvider.GetMissionData(playerMission.id);
                if(missionData != null)
                {
                    Entity missionEntity = objectFactory.CreateMissionObject(missionData, playerMission);
                }
            }
        }

        /// <summary>
        /// Each saved coin bag becomes a grid entity that carries its held amount. Its label shows
        /// the amount through GetFormattedCeilingValue. The bag is positioned and coloured only if
        /// its saved cell exists.
        /// </summary>
        private void CreatePlayerCoinBagObjects()
        {
            foreach(PlayerCoinBagObject playerCoinBag in playerCoinBagObjects)
            {
                ObjectDataVO coinBagData = dataProvider.GetObject(playerCoinBag.id);

                Entity coinBagEntity = objectFactory.CreateGridEntity(coinBagData, playerCoinBag);
                coinBagEntity.AddCoinBag(playerCoinBag.heldAmount);
                coinBagEntity.viewObject.GetComponent<ViewText>().SetText(MergeKingdomUtils.GetFormattedCeilingValue(playerCoinBag.heldAmount));

                Cell coinBagCell = gridController.GetCell(playerCoinBag.row, playerCoinBag.col);
                if(coinBagCell != null)
                {
                    worldController.SetEntityPosition(coinBagEntity, coinBagCell.row, coinBagCell.column, coinBagEntity, false, Easing.Functions.QuadraticEaseInOut, 0.3f);
                    UpdateEntityColorOnCell(coinBagCell);
                }
            }
        }

        /// <summary>
        /// Empty cells are ignored. If the occupant is the footprint entity that contains the cell,
        /// it is full colour only when every cell of that footprint is healed. Otherwise this cell
        /// alone decides: dead means greyscale, alive means full colour.
        /// </summary>
        public void UpdateEntityColorOnCell(Cell cell)
        {
            if (!cell.IsEmpty())
            {
                ObjectViewController objView = cell.GetOccupant().viewObject.GetComponent<ObjectViewController>();
                Entity objFaprintEntity = gridController.GetFootprintEntityThatContainsCell(cell);
                if(objFaprintEntity == cell.GetOccupant())
                {
                    if (gridController.AreAllCellsInEntityFootprintHealed(objFaprintEntity))
                    {
                        objView.SetFullColor();
                    }
                    else
                    {
                        objView.SetGreyScale();
                    }
                }
                else
                {
                    if (cell.IsDead())
                    {
                        objView.SetGreyScale();
                    }
                    else
                    {
                        objView.SetFullColor();
                    }
                }
            }
        }

        /// <summary>
        /// Handles entities flagged dirty that sit on a grid cell. Entities without a grid
        /// component, or whose cell is null, keep their dirty flag and are looked at again next
        /// frame.
        /// </summary>
        private void UpdateVisibilityDirtyObjects()
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.DirtyObject));
            foreach (Entity e in entities)
            {
                ObjectDataVO objData = dataProvider.GetObject(e.gameObject.id);

                if (e.hasGrid)
                {
                    Cell cell = e.grid.cell;

                    if(cell != null)
                    {
                        Entity cloudEntity = worldController.GetCloudAt(cell.row, cell.column);

                        // && binds tighter than ||, so the object shows when there is no cloud on
                        // its cell, or when the cloud is hidden and the object is active at start.
                        // With a visible cloud it is always hidden.
                        e.viewObject.GetComponent<ObjectViewController>().gameObject.SetActive(cloudEntity == null || !cloudEntity.cloud.isVisible && objData.activeAtStart);
                        e.isDirtyObject = false;

                        UpdateEntityColorOnCell(cell);
                    }
                }
            }
        }

        /// <summary>
        /// For each dirty cloud, the tile under it is hidden while the cloud is visible. When the
        /// cloud stops being visible, the tile is shown and its appear animation is triggered. Any
        /// occupant follows the tile's visibility and has its colour refreshed.
        /// </summary>
        private void UpdateVisibilityDirtyClouds()
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Cloud, GameMatcher.DirtyCloud));
            foreach (Entity e in entities)
            {
                CellController ctrl = GetCellController(e.cloud.row, e.cloud.col);
                if (ctrl != null)
                {
                    ctrl.gameObject.SetActive(!e.cloud.isVisible);
                    if (!e.cloud.isVisible)
                    {
                        ctrl.Animator.SetTrigger("OnAppear");
                    }
                    if (!ctrl.ownerCell.IsEmpty())
                    {
                        ctrl.ownerCell.GetOccupant().viewObject.SetActive(!e.cloud.isVisible);
                        UpdateEntityColorOnCell(ctrl.ownerCell);
                    }
                }

                // Cleared even when no tile controller exists at the cloud's position, so such
                // clouds are not retried.
                e.isDirtyCloud = false;
            }
        }

        /// <summary>
        /// Only dirty cells whose occupant has at least one renderer are re-sorted. Knight,
        /// harvester and quest renderers are re-sorted every frame regardless of dirtiness, since
        /// they move between cells.
        /// </summary>
        private void SortLayer()
        {
            List<Cell> dirtyCells = new List<Cell>();
            List<Cell> cells = gridController.GetDirtyCells();
            for(int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                if (!cell.IsEmpty() && cell.GetOccupant().hasView && cell.GetOccupant().view.renderers != null && cell.GetOccupant().view.renderers.Count > 0)
                {
                    dirtyCells.Add(cell);
                }
            }


            List<SpriteRenderer> knightsAndPeasant = new List<SpriteRenderer>();
            GetKnightsAndPeasantRenderers(knightsAndPeasant);

            SortCellArray(dirtyCells);
            SortRenderArray(knightsAndPeasant);
        }

        /// <summary>
        /// WorldToCart gives fractional coordinates and the int casts truncate toward zero, so
        /// (2.9, 3.4) maps to cell (2, 3) and (-0.5, 1.2) maps to (0, 1).
        /// </summary>
        private Cell GetCellForRenderer(SpriteRenderer renderer)
        {
            Vector2 cellCoords = isoTransform.WorldToCart(renderer.gameObject.transform.position);
            return gridController.GetCell((int)cellCoords.x, (int)cellCoords.y);
        }

        /// <summary>
        /// Every renderer of the occupant gets the same order, LAYER_1_RENDER_ORDER_START minus the
        /// cell's render order, so a cell with render order 40 draws at 9960.
        /// </summary>
        private void SortCellArray(List<Cell> cellArray)
        {
            int descObjectLayer = 0;
            foreach (Cell dirty in cellArray)
            {
                foreach(SpriteRenderer renderer in dirty.GetOccupant().view.renderers)
                {
                    renderer.sortingOrder = LAYER_1_RENDER_ORDER_START - (gridController.GetCellRenderOrder(dirty));
                }
            }
        }

        /// <summary>
        /// Tiles are ordered by descending world y, so tiles higher on screen get lower orders and
        /// draw first. For example, tiles at y 3.0, 1.5 and 0.0 get orders 0, 1 and 2. List.Sort is
        /// not stable, so tiles at equal y may swap order between calls.
        /// </summary>
        private void SortTiles()
        {
            tileObjects.Sort(delegate(CellController x, CellController y)
            { return y.transform.position.y.CompareTo(x.transform.position.y); });

            int incOrder = 0;
            foreach (CellController ctrl in tileObjects)
            {
                ctrl.SetSortingOrder(incOrder++);
            }
        }

        /// <summary>
        /// A renderer takes its cell's base order. It gets one order higher, drawing in front of
        /// the occupant, when its x+y is below the occupant's. Example: with render order 50 the
        /// base is 9950, and an occupant at x+y 5 with a unit at x+y 3 puts the unit at 9951.
        /// </summary>
        private void SortRenderArray(List<SpriteRenderer> renderArray)
        {
            foreach (SpriteRenderer renderer in renderArray)
            {
                Cell cell = GetCellForRenderer(renderer);
                if (cell != null && renderer != null)
                {

                    int descObjectLayer = 0;
                    if (!cell.IsEmpty())
                    {
                        float cellDepth = cell.GetOccupant().GetPosition().x + cell.GetOccupant().GetPosition().y;
                        float rendererPosition = renderer.transform.position.x + renderer.transform.position.y;

                        if(cellDepth > rendererPosition)
                        {
                            descObjectLayer = -1;
                        }
                    }

                    renderer.sortingOrder = LAYER_1_RENDER_ORDER_START - gridController.GetCellRenderOrder(cell) - descObjectLayer;
                }
            }
        }

        private void SortClouds()
        {
            List<SpriteRenderer> cloudRenderers = new List<SpriteRenderer>();
            GetAllCloudRenderers(cloudRenderers);
            SortRenderArray(cloudRenderers);
        }

        /// <summary>
        /// Gathers the renderers of every cloud entity whose row and col match.
        /// </summary>
        private List<SpriteRenderer> GetCloudRenderersAt(int row, int col)
        {
            List<SpriteRenderer> finalArray = new List<SpriteRenderer>();
            Entity[] spriteCloudEntities = Pools.sharedInstance.game.GetGroup(GameMatcher.Cloud).GetEntities();
            foreach (Entity e in spriteCloudEntities)
            {
                if (e.row == row && e.col == col)
                {
                    finalArray.AddRange(e.view.renderers);
                }
            }

            return finalArray;
        }

        private void GetAllCloudRenderers(List<SpriteRenderer> spriteRenderers)
        {
            Entity[] spriteCloudEntities = Pools.sharedInstance.game.GetGroup(GameMatcher.Cloud).GetEntities();
            foreach (Entity e in spriteCloudEntities)
            {
                spriteRenderers.AddRange(e.view.renderers);
            }
        }

        /// <summary>
        /// Picks knights, harvesters and quest entities that are neither on the grid nor floating;
        /// these are the free-moving units sorted each frame.
        /// </summary>
        private void GetKnightsAndPeasantRenderers(List<SpriteRenderer> spriteRenderers)
        {
            Entity[] spriteRenderOrderEntities =
                Pools.sharedInstance.game.GetEntities(Matcher.AnyOf(GameMatcher.Knight, GameMatcher.Harvester, GameMatcher.Quest).NoneOf(GameMatcher.Grid, GameMatcher.Floating));
            foreach (Entity e in spriteRenderOrderEntities)
            {
                List<SpriteRenderer> renderers = e.view.renderers;
                spriteRenderers.AddRange(renderers);
            }
        }

        /// <summary>
        /// Scans offsets 0 to 2 on both axes, a 3×3 block whose top-left corner is the given cell
        /// (the cell included). It keeps only occupied, non-void cells and returns the shared
        /// neighbourCells buffer. A null cell returns null.
        /// </summary>
        private List<Cell> GetAllNeighbourCells(Cell cell)
        {
            if (cell == null)
            {
                return null;
            }

            neighbourCells.Clear();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Cell nextCell = gridController.GetCell(cell.row + i, cell.column + j);
                    if (nextCell != null && !nextCell.IsEmpty() && !nextCell.IsVoidCell())
                    {
                        neighbourCells.Add(nextCell);
                    }
                }
            }
            return neighbourCells;
        }

        /// <summary>
        /// Collects renderers from every entity with a View component into the caller's list.
        /// </summary>
        private void GetAllRenderers(List<SpriteRenderer> spriteRenderers)
        {
            Entity[] spriteRenderOrderEntities = Pools.sharedInstance.game.GetEntities(GameMatcher.View);
            foreach (Entity e in spriteRenderOrderEntities)
            {
                List<SpriteRenderer> renderers = e.view.renderers;
                spriteRenderers.AddRange(renderers);
            }
        }

        /// <summary>
        /// Resolves the cell by coordinates and defers to the Cell overload.
        /// </summary>
        public TileDataVO GetTileDataForCell(int row, int col)
        {
            Cell cell = gridController.GetCell(row, col);
            return GetTileDataForCell(cell);
        }

        /// <summary>
        /// Picks the tile to draw for a cell. A dead cell, a cell with no footprint entity, or a
        /// cell whose top-priority footprint is not fully healed uses the tile for its own typeId.
        /// Otherwise the footprint object's footprintStateId tile is used, falling back to the
        /// cell's typeId tile when that lookup yields null.
        /// </summary>
        public TileDataVO GetTileDataForCell(Cell cell)
        {
            bool areAllEntityCellsHealed = false;
            Entity highestPriorityFootprint = gridController.GetHighestPriorityFootprintEntity(cell);
            if(highestPriorityFootprint != null)
            {
                areAllEntityCellsHealed = gridController.AreAllCellsInEntityFootprintHealed(highestPriorityFootprint);
            }

            // if there is no custom footprintStateId, get default, otherwise we use cell typeId as default
            // this is a backup from the old way of defining terrains (dynamically instead of preset in LevelData)
            if (cell != null)
            {
                if (cell.IsDead() || !areAllEntityCellsHealed)
                {
                    return dataProvider.GetTileData(cell.typeId);
                }
            }

            ObjectDataVO objData = dataProvider.GetObject(highestPriorityFootprint.gameObject.id);
            TileDataVO objTileData = dataProvider.GetTileData(objData.footprintStateId);

            return objTileData ?? dataProvider.GetTileData(cell.typeId);
        }


        /// <summary>
        /// Cells with a row or column index of 20 or more are never repainted by the footprint
        /// paths. UpdateCellControllerForCell does not apply this check.
        /// </summary>
        private bool ShouldSetCellVisual(Cell cell)
        {
            if (cell.row >= 20 || cell.column >= 20)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Without the checkerboard flag, variant 0 is always used. Null tile data or a cell
        /// without a controller leaves the tile unchanged.
        /// </summary>
        private void SetCellVisualWithTileData(Cell cell, TileDataVO tileData, bool checkerboardEffect)
        {
            if(!ShouldSetCellVisual(cell))
            {
                return;
            }

            CellController ctrl = GetCellControllerForCell(cell);
            int checkerboardIndex = 0;
            if (checkerboardEffect && tileData != null)
            {
                checkerboardIndex = GetCheckboardVariantIndex(cell.row, cell.column, tileData.stateVariant.Count);
            }

            if (tileData != null && ctrl != null)
            {
                ctrl.SetCellState(tileData.stateVariant[checkerboardIndex]);
            }

        }

        /// <summary>
        /// Walks the entity's footprint matrix from its anchor cell, skipping entries that are
        /// neither occupied nor area-of-effect, and repaints each covered cell with
        /// GetTileDataForCell. The value named cellCol is passed as GetCell's first argument and
        /// cellRow as its second. The other footprint methods use the same pairing, so change them
        /// together.
        /// </summary>
        public void SetGridCellRenderWithEntityFootprint(Entity fpEntity, bool checkerboardEffect)
        {
            int orig_row = fpEntity.grid.cell.row;
            int orig_col = fpEntity.grid.cell.column;

            FootprintDataVO objFootprint = dataProvider.GetObjectFootPrint(fpEntity.gameObject.id);

            for (int row = 0; row < objFootprint.Rows; ++row)
            {
                for (int col = 0; col < objFootprint.Cols; ++col)
                {
                    if (!objFootprint.IsOccupiedOrAreaOfEffect(row, col))
                    {
                        continue;
                    }

                    int cellCol = MergeKingdomUtils.FootprintColToCartCoord(orig_row, col, objFootprint);
                    int cellRow = MergeKingdomUtils.FootprintRowToCartCoord(orig_col, row, objFootprint);
                    Cell cell = gridController.GetCell(cellCol, cellRow);

                    // Footprint entries that fall outside the grid are skipped.
                    if(cell == null)
                    {
                        continue;
                    }

                    TileDataVO tileData = GetTileDataForCell(cell);
                    SetCellVisualWithTileData(cell, tileData, checkerboardEffect);
                }
            }
        }

        /// <summary>
        /// Finds the highest-priority footprint covering (row, col), then re-bases row and col on
        /// that entity's anchor cell. The loop therefore repaints the entity's whole footprint, not
        /// just the cell passed in. With no footprint entity there, it does nothing.
        /// </summary>
        public void SetGridCellRenderForFootprintAtLocation(int row, int col, bool checkerboardEffect, bool playPlacementFX = false, Entity placementEntity = null)
        {
            Entity fpEntity = gridController.GetHighestPriorityFootprintEntity(row, col);
            if (fpEntity == null)
            {
                return;
            }

            FootprintDataVO objFootprint = dataProvider.GetObjectFootPrint(fpEntity.gameObject.id);

            row = fpEntity.grid.cell.row;
            col = fpEntity.grid.cell.column;

            ObjectDataVO objData = dataProvider.GetObject(fpEntity.gameObject.id);
            TileDataVO tileData = dataProvider.GetTileData(objData.footprintStateId);

            for (int currRow = 0; currRow < objFootprint.Rows; ++currRow)
            {
                for (int currCol = 0; currCol < objFootprint.Cols; ++currCol)
                {
                    if (!objFootprint.IsOccupiedOrAreaOfEffect(currRow, currCol))
                    {
                        continue;
                    }

                    int cellCol = MergeKingdomUtils.FootprintColToCartCoord(row, currCol, objFootprint);
                    int cellRow = MergeKingdomUtils.FootprintRowToCartCoord(col, currRow, objFootprint);
                    Cell cell = gridController.GetCell(cellCol, cellRow);

                    if(cell == null)
                    {
                        continue;
                    }

                    // Replaces the tile data read from footprintStateId above with the per-cell
                    // choice, so dead or unhealed cells keep their own tile.
                    tileData = GetTileDataForCell(cell);
                    SetCellVisualWithTileData(cell, tileData, checkerboardEffect);

                    // check if is the specific footprint cell we're replacing (this could be for instance setting the visual for
                    // the harvester area-of-effect, we have to make sure we're setting at the exact location of the entity we're replacing)
                    // and play placement VFX
                    if (playPlacementFX && fpEntity == placementEntity)
                    {
                        Vector2 cellPos = isoTransform.CartToIsoCenter(cellCol, cellRow);
                        objectFactory.CreateParticleFX(objFootprint.placementParticleFX, (Vector3)cellPos);
                    }
                }
            }
        }

        /// <summary>
        /// Like the other footprint painters, but anchored at the entity's own row and col
        /// components rather than its grid cell.
        /// </summary>
        public void SetGridCellDefaultRenderForFootprint(Entity entity, bool checkerboardEffect)
        {
            FootprintDataVO objFootprint = dataProvider.GetObjectFootPrint(entity.gameObject.id);

            ObjectDataVO objData = dataProvider.GetObject(entity.gameObject.id);
            TileDataVO tileData = dataProvider.GetTileData(objData.footprintStateId);

            for (int row = 0; row < objFootprint.Rows; ++row)
            {
                for (int col = 0; col < objFootprint.Cols; ++col)
                {
                    if (!objFootprint.IsOccupiedOrAreaOfEffect(row, col))
                    {
                        continue;
                    }

                    int cellCol = MergeKingdomUtils.FootprintColToCartCoord(entity.row, col, objFootprint);
                    int cellRow = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, row, objFootprint);
                    Cell cell = gridController.GetCell(cellCol, cellRow);

                    if (cell == null)
                    {
                        continue;
                    }
                    tileData = GetTileDataForCell(cell);
                    SetCellVisualWithTileData(cell, tileData, checkerboardEffect);
                }
            }
        }

        /// <summary>
        /// Returns the piece with the largest footprintPriority. The comparison is strict, so on a
        /// tie the earliest in the list wins, and an empty list returns null.
        /// </summary>
        public Entity GetHighestPriorityExpansionPiece(List<Entity> expansionPieces)
        {
            Entity returnExpansionPiece = null;
            FootprintDataVO priorityExpansionFootprint = null;

            foreach(Entity entity in expansionPieces)
            {
                FootprintDataVO expansionFootprint = dataProvider.GetObjectFootPrint(entity.gameObject.id);
                if (priorityExpansionFootprint == null ||
                    priorityExpansionFootprint.footprintPriority < expansionFootprint.footprintPriority)
                {
                    priorityExpansionFootprint = expansionFootprint;
                    returnExpansionPiece = entity;
                }
            }

            return returnExpansionPiece;
        }

        /// <summary>
        /// Only expansion-piece entities with a non-default footprint start a refresh.
        /// </summary>
        public void RefreshAllFootprintStatusForAllEntities()
        {
            // start render processed on all expansion pieces
            Entity[] entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Footprint, GameMatcher.ExpansionPiece));

            foreach (Entity entity in entities)
            {
                if (entity.footprint.footprint.isDefault)
                {
                    continue;
                }

                RefreshAllFootprintStatus(entity);
            }
        }

        /// <summary>
        /// Takes the start entity's neighbours and splits them into pieces that grant expansion and
        /// everything else. Every other neighbour is re-footprinted to the highest-priority
        /// granting piece, repainted, and given a record of that override. With no granting
        /// neighbour nothing changes, and existing overrides stay until CheckAllEntityOverrides
        /// removes them.
        /// </summary>
        public void RefreshAllFootprintStatus(Entity start)
        {
            // check some conditions to exit early
            if (start == null || !start.hasFootprint || !start.footprint.footprint.expansionPiece)
            {
                return;
            }

            // start processing: get neighbours
            List<Entity> entList = new List<Entity>();
            gridController.GetAllNeighbours(start, ref entList);

            // filter out expansion pieces in the neighbours list
            List<Entity> expansionList = entList.FindAll(o => o.footprint.footprint.grantsExpansion);
            Entity priorityExpansion = GetHighestPriorityExpansionPiece(expansionList);

            // resting list has all of the neighbours that are not the highest priority expansion piece
            // Among the neighbours there can be other footprints, which we have to handle separetly
            foreach(Entity ent in expansionList)
            {
                entList.Remove(ent);
            }
            if (priorityExpansion != null)
            {
                // replace the neighbours footprint with this expansion pieces footprint
                for (int i = 0; i < entList.Count; ++i)
                {
                    Entity otherEntity = entList[i];
                    gridController.SetAllFootprintCellsToFootprint(otherEntity, priorityExpansion);
                    SetGridCellRenderWithEntityFootprint(otherEntity, true);
                    otherEntity.footprint.currOverride = priorityExpansion;
                }
            }
        }

        /// <summary>
        /// For each non-default expansion piece, any neighbour whose recorded override is no longer
        /// among those neighbours has the override removed, its cells repainted and the record
        /// cleared.
        /// </summary>
        public void CheckAllEntityOverrides()
        {
            Entity tempPriorityExpansion = null;
            Entity[] entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Footprint, GameMatcher.ExpansionPiece));
            List<Entity> entList = new List<Entity>();
            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                if (entity.footprint.footprint.isDefault)
                {
                    continue;
                }

                tempPriorityExpansion = entity;
                gridController.GetAllNeighbours(tempPriorityExpansion, ref entList);

                foreach(Entity ent in entList)
                {
                    if(ent.footprint.currOverride != null && !entList.Contains(ent.footprint.currOverride))
                    {
                        gridController.RemoveFootprintOverride(ent, true);
                        SetGridCellRenderWithEntityFootprint(ent, true);
                        ent.footprint.currOverride = null;
                    }
                }
                // Emptied after each entity so the next GetAllNeighbours call starts from an empty
                // list.
                entList.Clear();
            }
        }

        /// <summary>
        /// When row is even, row × boardWidth is even, so the result is col % 2. When row is odd,
        /// boardWidth is odd, so the parity flips. That gives (0,0)→0, (0,1)→1, (1,0)→1, (1,1)→0.
        /// The clamp keeps the index below maxVariants, so a single variant always yields 0.
        /// </summary>
        private int GetCheckboardVariantIndex(int row, int col, int maxVariants)
        {
            int boardWidth = 2048 + (row % 2);
            return Mathf.Clamp((row * boardWidth + col) % 2, 0, maxVariants-1);
        }

        /// <summary>
        /// Renderers are sorted first. Cloud visibility runs before object visibility, so objects
        /// uncovered by a cloud are re-evaluated in the same frame. Dirty cells are cleared last,
        /// after SortLayer has read them.
        /// </summary>
        public void Execute()
        {
            SortLayer();
            UpdateVisibilityDirtyClouds();
            UpdateVisibilityDirtyObjects();

            gridController.ClearDirtyCells();
        }

        /// <summary>
        /// Matches by row and column, so an equal but different Cell instance still finds its tile.
        /// Returns null for void or unknown positions.
        /// </summary>
        public CellController GetCellController(Cell owner)
        {
            foreach (var ctrl in tileObjects)
            {
                if (ctrl.ownerCell.row == owner.row && ctrl.ownerCell.column == owner.column)
                {
                    return ctrl;
                }
            }
            return null;
        }

        public CellController GetCellController(int row, int col)
        {
            foreach (var ctrl in tileObjects)
            {
                if (ctrl.ownerCell.row == row && ctrl.ownerCell.column == col)
                {
                    return ctrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the footprint's reveal matrix when it has one, otherwise the plain footprint. Each
        /// non-zero entry is an ordering key. Sorting ascending makes an entry 1 reveal before 2
        /// and 3, while zeros and cells outside the grid are left out.
        /// </summary>
        private List<CellRevealAnimData> GetCellRevealAnimData(Entity entity)
        {
            List<CellRevealAnimData> revealData = new List<CellRevealAnimData>();

            FootprintDataVO objFootprint = entity.footprint.footprint;
            int[,] revealPosArray = objFootprint.footprintReveal ?? objFootprint.footprint;

            for (int row = 0; row < revealPosArray.GetLength(0); ++row)
            {
                for (int col = 0; col < revealPosArray.GetLength(1); ++col)
                {
                    if (revealPosArray[row, col] == 0)
                    {
                        continue;
                    }

                    int cellCol = MergeKingdomUtils.FootprintColToCartCoord(entity.row, col, objFootprint);
                    int cellRow = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, row, objFootprint);
                    Cell cell = gridController.GetCell(cellCol, cellRow);

                    if (cell != null)
                    {
                        CellRevealAnimData cellAnimData = new CellRevealAnimData();
                        cellAnimData.cell = cell;
                        cellAnimData.position = revealPosArray[row, col];
                        revealData.Add(cellAnimData);
                    }
                }
            }

            revealData.Sort(delegate(CellRevealAnimData x, CellRevealAnimData y)            
            { return x.position.CompareTo(y.position); });

            return revealData;
        }

        /// <summary>
        /// Coroutine that reveals a footprint cell by cell. If a reveal is already flagged as
        /// running, it yields one frame before continuing.
        /// </summary>
        public IEnumerator DoRevealFootprintAnimation(Entity target, bool lerpCamera = false, bool showPopupText = false)
        {
            if(isAnimatingReveal)
            {
                yield return null;
            }
            
            isAnimatingReveal = true;

            Vector2 targetPos = Vector2.zero;
            List<CellRevealAnimData> revealData = GetCellRevealAnimData(target);

            foreach(CellRevealAnimData cellData in revealData)
            {
                Vector2 pos = isoTransform.CartToIsoCenter(cellData.cell.row, cellData.cell.column);
                targetPos += pos;
            }

            // grab average target position to lerp camera
            if(lerpCamera && revealData.Count > 0)
            {
                // The camera target is the mean of the revealed cells' iso centres; for example,
                // centres (0,0) and (2,1) give (1,0.5). The camera moves only when asked and when
                // at least one cell is revealed.
                targetPos /= revealData.Count;
                var cameraCtrl = GameObject.FindObjectOfType<CameraContainerController>().activeController;
                cameraCtrl.LookAtPosition = targetPos;
            }

            // reveal cells behind clouds
            foreach (CellRevealAnimData cellAnimData in revealData)
            {
                // Only live cells are repainted and get the unlock effect, but the 0.3 second wait
                // applies to every entry, so the pacing stays the same either way.
                if (cellAnimData != null &&
                    !cellAnimData.cell.IsDead())
                {
                    UpdateCellControllerForCell(cellAnimData.cell);
                    UpdateEntityColorOnCell(cellAnimData.cell);
                    Vector2 vfxPos = isoTransform.CartToIsoCenter(cellAnimData.cell.row, cellAnimData.cell.column);
                    objectFactory.CreateParticleFX(target.footprint.footprint.healUnlockFX, (Vector3)vfxPos);
                }

                yield return new WaitForSeconds(0.3f);
            }

            // After the staged reveal, the whole footprint is repainted and expansion overrides
            // are refreshed before the flag is cleared.
            SetGridCellDefaultRenderForFootprint(target, true);
            RefreshAllFootprintStatusForAllEntities();

            isAnimatingReveal = false;
        }
    }
}

/*
 * Keeps the expedition items placed on the expedition building's footprint in sync with player
 * data. Footprint cells are the area-effect cells of the building's footprint, mapped to grid
 * cells. While an expedition item is dragged, drop effects mark those cells. When an item or the
 * building drag ends, the footprint occupants are collected again. The same happens when the heal
 * or grid-position events fire for an expedition entity. Items whose type repeats are moved off
 * the footprint, keeping the highest level, and the remaining ids are stored on playerData and
 * sent to the backend under "expedition_items". Initialize subscribes to both events and runs one
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ExpeditionBuildingFootprintController : DragHandler, Entitas.IInitializeSystem
        {
            /// <summary>
            /// Cached building entity read through expeditionBuilding; it is looked up again
            /// whenever it is null or has lost its GameObject component.
            /// </summary>
            private Entitas.Entity _eb_instance;
            private WorldController worldController;
            private GridController  gridController;
            private ObjectFactory objectFactory;
            private IsoTransform isoTransform;
            private DataProvider dataProvider;
		    private PlayerData playerData;

            /// <summary>
            /// Drop effects shown during an item drag. DisableDropUI hides them and empties the
            /// list.
            /// </summary>
            List<GameObject> dropItemFxList = new List<GameObject>();
            /// <summary>
            /// Effects marking the currently valid expedition items, hidden at the start of each
            /// update.
            /// </summary>
            List<GameObject> activeIdleFXList = new List<GameObject>();
            
            public ExpeditionBuildingFootprintController(WorldController worldController, GridController  gridController)
            {
                this.worldController = worldController;
                this.gridController  = gridController;
                
                objectFactory        = ServiceLocator.Instance.GetService<ObjectFactory>();
                isoTransform         = ServiceLocator.Instance.GetService<IsoTransform>();
                dataProvider         = ServiceLocator.Instance.GetService<DataProvider>();
                playerData           = dataProvider.GetData<PlayerData>("playerData");
            }

            private Entitas.Entity expeditionBuilding 
            { 
                get 
                {                
                    if(_eb_instance == null || _eb_instance.hasGameObject == false)
                    {
                        // The lookup may return null, in which case the footprint is treated as
                        // having no cells.
                        _eb_instance = worldController.GetEntityOfType(GameObjectType.EXPEDITION_BUILDING, false);
                    }

                    return _eb_instance;
                } 
            }

            public bool StartDrag(Vector2 touchPos, Entitas.Entity dragged)
            {
                // Only dragging an expedition item shows the drop effects; other drags are
                // ignored.
                if(dragged != null && dragged.gameObject.type == GameObjectType.EXPEDITION_ITEM)
                {
                    EnableDropUIOnEmptyCells();
                }

                return false;
            }
            
            public bool Drag(Vector2 touchPos, Entitas.Entity dragged)
            {
                return false;
            }
            
            public bool EndDrag(Vector2 touchPos, Entitas.Entity dragged)
            {
                // Ending an item drag hides the drop effects before recounting. Ending a building
                // drag only recounts, since the footprint may now cover other cells.
                if(dragged != null && dragged.hasGameObject && dragged.gameObject.type == GameObjectType.EXPEDITION_ITEM)
                {
                    DisableDropUI();
                    UpdateExpeditionItems(track: true);
                }

                if(dragged != null && dragged.hasGameObject && dragged.gameObject.type == GameObjectType.EXPEDITION_BUILDING)
                {   
                    UpdateExpeditionItems(track: true);
                }

                return false;
            }

            private void EnableDropUIOnEmptyCells()
            {
                List<Cell> footprintCells = GetAllCellsOnExpeditionBuilding();

                foreach(Cell cell in footprintCells)
                {
                    // One drop effect is created on each footprint cell, at the cell's isometric
                    // centre.
                    GameObject dropItemFX = objectFactory.CreateParticleFX("drop_item_fx", isoTransform.CartToIsoCenter(cell.row, cell.column));
                    dropItemFxList.Add(dropItemFX);
                }
            }

            private void DisableDropUI()
            {
                foreach(GameObject go in dropItemFxList)
                {
                    // Effects are deactivated, not destroyed, and the list is cleared, so the next
                    // drag creates new ones.
                    go.SetActive(false);
                }
                dropItemFxList.Clear();
            }

            private void UpdateExpeditionItems(bool track = false)
            {
                List<Cell> footprintCells = GetAllCellsOnExpeditionBuilding();

                foreach(GameObject go in activeIdleFXList)
                {
                    go.SetActive(false);
                }

                List<Entitas.Entity> occupants = new List<Entitas.Entity>();
                foreach(Cell cell in footprintCells)
                {
                    // A cell counts only when its occupant has an ExpeditionItem component and its
                    // type is EXPEDITION_ITEM.
                    if(cell.IsEmpty() == false 
                            && cell.GetOccupant().hasExpeditionItem 
                            && cell.GetOccupant().gameObject.type == GameObjectType.EXPEDITION_ITEM)
                    {
                        occupants.Add(cell.GetOccupant());
                    }
                }

                // The returned list holds at most one entity per item type; duplicates have
                // already been moved away.
                List<Entitas.Entity> validOccupants = CheckAndRemoveDuplicateItemType(occupants);
                List<string> items = new List<string>();
                foreach(Entitas.Entity occupant in validOccupants )
                {   
                    GameObject go = objectFactory.CreateParticleFX("expedition_item_active_vfx", isoTransform.CartToIsoCenter(occupant.grid.cell.row, occupant.grid.cell.column));
                    activeIdleFXList.Add(go);

                    items.Add(occupant.gameObject.id);
                }

                // The stored list is replaced in full and sent as a JSON array of object ids. The
                // success and error callbacks only log.
                playerData.expeditionItems = items;
                MergeKingdomServices.GetGBSPersistenceModule()
                    .SetData("expedition_items", 
                        Newtonsoft.Json.JsonConvert.SerializeObject(playerData.expeditionItems), 
                        () => {
                            Debug.Log("[EXPEDITION ITEMS SERVER] items were save successfully");
                        },
                        (GameBackendServiceException exception) => {
                            Debug.LogError("[EXPEDITION ITEMS SERVER] error when saving the items " + exception.Message);
                        }
                    );

                // Tracking happens only when track is set, as it is on drag ends. The count sent
                // is the number of footprint cells, not the number of items.
                if(track && expeditionBuilding != null) {
                    GameTracker.TrackExpeditionBuilding("fill", footprintCells.Count, -1, expeditionBuilding.gameObject.level, playerData.expeditionItems, -1);
                }
            }

            /// <summary>
            /// This function receives all the active items and checks if there are repeated ones, keeping the one with the higher level
            /// and moving to an empty cell the other one
            /// </summary>
            /// <param name="occupants"> List of all the active items on the expedition footprint</param>
            /// <returns>The valid occupants (No repeated items) </returns>
            private List<Entitas.Entity> CheckAndRemoveDuplicateItemType(List<Entitas.Entity> occupants)
            {
                //1. sortOccupantsByLevel
                Action<List<Entitas.Entity>> sortOccupantsByLevel = (list) => {
                    // Negating CompareTo sorts by level from highest to lowest, so levels 2, 5 and
                    // 3 become 5, 3 and 2. List.Sort is not stable, so items of equal level may
                    // come in any order.
                    list.Sort( delegate(Entitas.Entity e1, Entitas.Entity e2) {
                        return (-1 * e1.gameObject.level.CompareTo(e2.gameObject.level));
                    });
                };
                sortOccupantsByLevel(occupants);
                
                //2. Recive all the lower leveled items with the same item type that are in the EB footprint
                var sameElementList = occupants.GroupBy(s => s.expeditionItem.itemType.ToUpper())
                    .SelectMany(grp => grp.Skip(1));
                
                //3. reassign the lower leveled item to a free footprint position
                foreach (Entitas.Entity occupant in sameElementList)
                {
                    // GroupBy groups on the upper-cased item type, and Skip(1) keeps every entry
                    // after the first of each group, that is, all but the highest level. "wood" at
                    // level 3 and "WOOD" at level 1 fall into one group, so the level 1 item is
                    // moved. GroupBy reads the whole source when enumeration starts, so removing
                    // from occupants inside this loop does not disturb the iteration.
                    occupants.Remove(occupant);
                    
                    // The footprint cells are fetched again for each duplicate and passed to
                    // GetClosestEmptyCell with the duplicate's current cell.
                    List<Cell> footprintCells  = GetAllCellsOnExpeditionBuilding();
                    Cell       newCell         = worldController.GetClosestEmptyCell(occupant.grid.cell, footprintCells);

                    // If no cell is found, the duplicate stays where it is but is still left out
                    // of the returned list.
                    if(newCell != null)
					{
						ObjectDataVO goData = dataProvider.GetObject(occupant.gameObject.id);
						// The floating text is shown at the old cell, before the entity is moved.
						objectFactory.ShowFloatingTextInWorld(
                            string.Format("Better {0} used", goData.displayName),    
                            isoTransform.CartToIsoCenter(occupant.grid.cell.row, occupant.grid.cell.column),
                            3.0f, Color.white, 40f
                        );
						
						worldController.SetEntityPosition(
							occupant, 
							newCell.row, newCell.column
						);
					}
                }

                return occupants;
            }

            public List<Cell> GetAllCellsOnExpeditionBuilding()
            {
                List<Cell> cells = new List<Cell>();
                if(expeditionBuilding != null)
                {
                    FootprintDataVO footprint = expeditionBuilding.footprint.footprint;
                    // Only cells flagged as area effect in the footprint grid are mapped to
                    // cartesian coordinates and added.
                    for (int row = 0; row < footprint.Rows; row++)
                    {
                        for (int col = 0; col < footprint.Cols; col++)
                        {
                            if(footprint.IsAreaEffect(row, col))
                            {
                                int X = MergeKingdomUtils.FootprintColToCartCoord(expeditionBuilding.row, col, footprint);
                                int Y = MergeKingdomUtils.FootprintRowToCartCoord(expeditionBuilding.col, row, footprint);

                                Cell cell = gridController.GetCell(X, Y); 

                                cells.Add(cell);
                            }
                        }
                    }
                }
                
                return cells;
            }

            private void TryRefreshExpeditionItems(Entitas.Entity spawned)
            {
                // Entities without a game object are ignored. Otherwise only expedition items or
                // the building itself trigger a recount, without tracking.
                if(spawned != null && spawned.hasGameObject)
                {
                    if(spawned.hasExpeditionItem == true ||
                        spawned.gameObject.type == GameObjectType.EXPEDITION_BUILDING)
                    {
                        UpdateExpeditionItems();
                    }
                }
            }

            public void Initialize()
            {        
                // Both events feed TryRefreshExpeditionItems. The update that follows brings the
                // items in line with the footprint at start-up.
                HealController.OnHealEntity += TryRefreshExpeditionItems;
                //when positioning an object, update the occupants (if there is no positioned entity we will have a crash)
                GridController.OnPositionGridEntity += TryRefreshExpeditionItems;  
                UpdateExpeditionItems();
            }
    }
}

/*
 * Holds the current level's board as a two-dimensional array of cells and tracks each cell's
 * occupant, the footprint entities layered on it, and its lock, dead and void state. Initialize
 * must run after construction: it sizes the board from the persistence service's level data,
 * builds every cell from tile-map data and caches each cell's occupied neighbours. Placing or
 * removing an entity walks its footprint grid, mapped onto cells by the MergeKingdomUtils helpers.
 * Each such change updates the empty-cell list and adds affected and connected occupied cells to a
 * shared dirty list, which other code reads and clears. Expansion pieces can take on the footprint
 * of the highest-priority adjacent entity that grants expansion, recorded as an override on the
 * piece.
 */
using System;
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BrataRen.MergeKingdom.Controllers.Grid
{
    /// <summary>
    /// Runs as an Entitas system, so Initialize is called by the systems pipeline; TearDown does
    /// nothing.
    /// </summary>
    public class GridController : IInitializeSystem, ITearDownSystem
    {
        private int[,] neighbourPattern = new int[,] { { 1, 1, 1 }, { 1, 0, 1 }, { 1, 1, 1 } };
        /// <summary>
        /// A 1 marks the four orthogonal neighbours of the centre slot; the adjacency searches
        /// below read only the 1 entries.
        /// </summary>
        private int[,] offsetPattern = new int[,] { { 0, 1, 0 }, { 1, 0, 1 }, { 0, 1, 0 } };
        /// <summary>
        /// Built in Initialize and used only as input to the footprint coordinate helpers, so that
        /// the neighbour scan maps its 3x3 slots around a cell the same way entity footprints are
        /// mapped.
        /// </summary>
        private FootprintDataVO neighbourFootprintDataVo;
        private DataProvider dataProvider;
        private TiledTileMap levelData;
        /// <summary>
        /// Indexed [row, column], and each cell stores the same row and column, which GetEntity and
        /// the coordinate comparisons rely on.
        /// </summary>
        private Cell[,] cells;
        private PersistenceManager persistenceManager;
        private TiledDataManager tiledDataManager;
        /// <summary>
        /// Zero until Initialize runs, so IsValidCell rejects every coordinate and GetCell returns
        /// null before then.
        /// </summary>
        public int rows { get; private set; }
        public int columns { get; private set; }

        /// <summary>
        /// After Initialize it holds every cell in ascending row + column order, that is, diagonal
        /// by diagonal from the top-left corner.
        /// </summary>
        private List<Cell> sorted = new List<Cell>();
        /// <summary>
        /// Shared dirty set; the helpers that add to it keep each cell at most once, and
        /// GetDirtyCells hands out this same list instance.
        /// </summary>
        private List<Cell> dirtyList = new List<Cell>();
        /// <summary>
        /// Cells with no occupant set by this controller; seeded with every cell in Initialize,
        /// then kept in step by SetCellOccupancyForEntity and RemoveWithFootprint.
        /// </summary>
        private List<Cell> emptyList = new List<Cell>();
        /// <summary>
        /// Scratch list reused by the row/column overload of SetCellDirty, so its contents are only
        /// valid until the next call.
        /// </summary>
        private List<Cell> neighbourCells = new List<Cell>();

        /// <summary>
        /// Pulls its collaborators from the service locator and registers itself on the persistence
        /// manager, so those services must already be registered when the controller is created.
        /// </summary>
        public GridController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>() as DataProvider;
            tiledDataManager = ServiceLocator.Instance.GetService<TiledDataManager>() as TiledDataManager;
            persistenceManager = ServiceLocator.Instance.GetService<PersistenceManager>() as PersistenceManager;
            persistenceManager.gridController = this;
        }

        /// <summary>
        /// Static, so every subscriber hears placements from any controller; it fires after the
        /// entity's cells and root cell are updated.
        /// </summary>
        public static event GridController.PositionEntityDelegate OnPositionGridEntity;

        /// <summary>
        /// Needs the player's level data before anything else, since the board size and each cell's
        /// tile ID come from it.
        /// </summary>
        public void Initialize()
        {
            levelData = persistenceManager.GetPlayerLevelData();
            rows = levelData.height;
            columns = levelData.width;

            // Level height becomes the row count and width the column count, so the array is
            // [height, width].
            cells = new Cell[rows, columns];
            // Fills column by column, so emptyList starts in column-major order;
            // GetClosestEmptyCellTutorial breaks ties in that order.
            for (int i = 0; i < columns; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    cells[j, i] = CreateCell(j, i);
                    emptyList.Add(cells[j, i]);
                    sorted.Add(cells[j, i]);
                }
            }

            // Pigeonhole sort keeps insertion order within each bucket, so cells on the same
            // diagonal stay in column-major order.
            sorted = PigeonHoleSort(sorted);

            // Must be assigned before the neighbour loop below, because GetAllNeighbourCells
            // passes it to the coordinate helpers.
            neighbourFootprintDataVo = new FootprintDataVO
            {
                footprint = new int[,] { { 2, 2, 2 }, { 2, 1, 2 }, { 2, 2, 2 } },
                expansionPiece = false,
                footprintEffectId = new List<string>(),
                footprintPriority = 1,
                footprintReveal = new int[0, 0],
                grantsExpansion = false,
                healUnlockFX = string.Empty,
                id = string.Empty,
                isDefault = false,
                placementParticleFX = string.Empty
            };

            // Each cell's cached neighbourCells is a snapshot of which neighbours are occupied at
            // this moment; later placements do not refresh it.
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < columns; i++)
                {
                    Cell cell = cells[j, i];
                    InitNeighbourCells(cell);
                }
            }
        }

        /// <summary>
        /// Sum of row and column; it ranges from 0 for the top-left cell to rows + columns - 2 for
        /// the bottom-right.
        /// </summary>
        private int CellWeight(Cell a)
        {
            return (a.row + a.column);
        }

        /// <summary>
        /// Buckets cells by CellWeight, then concatenates the buckets in weight order. For a 3-row,
        /// 4-column board, weights run 0 to 5 and there are 8 buckets, so every weight has a slot.
        /// </summary>
        private List<Cell> PigeonHoleSort(List<Cell> cells)
        {
            //using Pigeon Hole sort
            int maxWeight = this.rows + this.columns;
            // One more bucket than the largest possible index rows + columns, so any weight
            // produced by CellWeight fits.
            List<Cell>[] pigeonHole = new List<Cell>[maxWeight + 1];
            for (int i = 0; i < pigeonHole.Length; i++)
            {
                pigeonHole[i] = new List<Cell>();
            }
            foreach (var item in cells)
            {
                int weight = CellWeight(item);
                pigeonHole[weight].Add(item);
            }
            List<Cell> sortedCells = new List<Cell>();
            foreach (var item in pigeonHole)
            {
                foreach (var item2 in item)
                {
                    sortedCells.Add(item2);
                }
            }

            return sortedCells;
        }

        /// <summary>
        /// Depends only on the column: with 8 columns, a cell in column 3 gets 24, whatever its
        /// row.
        /// </summary>
        public int GetCellRenderOrder(Cell cell)
        {
            return cell.column * columns;
        }

        private void InitNeighbourCells(Cell cell)
        {
            // Fills the cell's own cached list, which SetCellDirty(Cell, bool) later adds
            // wholesale to the dirty set.
            GetAllNeighbourCells(cell, cell.neighbourCells);
        }

        /// <summary>
        /// Reads the tile ID from the level's first tile-map layer (index 0) at this row and
        /// column, then looks up that tile type's dead level and dead HP from the data provider.
        /// </summary>
        private Cell CreateCell(int row, int column)
        {
            var cell = new Cell();
            cell.row = row;
            cell.column = column;

            cell.typeId = tiledDataManager.GetTileIDFromTileMap(levelData.properties.levelNum, 0, row, column);
            var deadLevel = dataProvider.GetDeadLevelForTile(cell.typeId);
            cell.deadLevel = deadLevel;
            cell.SetDeadHP(dataProvider.GetDeadHPForTile(cell.typeId));

            return cell;
        }

        public void TearDown()
        {
        }

        /// <summary>
        /// Returns null for coordinates off the board or before the array exists; most callers
        /// below rely on this null instead of checking bounds.
        /// </summary>
        public Cell GetCell(int row, int column)
        {
            return IsValidCell(row, column) && cells != null ? cells[row, column] : null;
        }

        /// <summary>
        /// Returns false when the footprint does not fit (off board, dead, locked or void cells),
        /// so a false result alone does not mean the spot is usable;
        /// GetClosestEmptyCellForFootprint checks validity first for that reason.
        /// </summary>
        public bool IsFootprintOccupied(int row, int column, FootprintDataVO footprint, Entity ignoreEntity = null)
        {
            if (IsValidCellForFootprint(row, column, footprint, ignoreEntity))
            {
                for (int i = 0; i < footprint.Rows; i++)
                {
                    for (int j = 0; j < footprint.Cols; j++)
                    {
                        // Footprint slot (i, j) maps with its column j giving the board row and
                        // its row i giving the board column, a transposed mapping used by every
                        // footprint walk in this class.
                        if (footprint.IsEmpty(i, j))
                        {
                            continue;
                        }

                        int newRow = MergeKingdomUtils.FootprintColToCartCoord(row, j, footprint);
                        int newCol = MergeKingdomUtils.FootprintRowToCartCoord(column, i, footprint);

                        Entity e = GetEntity(newRow, newCol);

                        // Only an occupant on a slot the footprint marks as occupied blocks
                        // placement; entities under area-of-effect slots do not.
                        if (e != null)
                        {
                            if (e == ignoreEntity)
                            {
                                continue;
                            }

                            if (footprint.IsOccupied(i, j))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the target cell is the occupant's root cell. The target must have an occupant.
        /// </summary>
        public bool IsOccupantOnCellRootEntity(Cell target)
        {
            var occupant = target.GetOccupant();
            return occupant.grid.cell == target;
        }

        /// <summary>
        /// A coordinate off the board counts as not empty.
        /// </summary>
        public bool IsCellEmpty(int row, int column)
        {
            if (!IsValidCell(row, column))
            {
                return false;
            }

            return cells[row, column].IsEmpty();
        }

        /// <summary>
        /// Every non-empty footprint slot, area of effect included, must land on an in-board cell
        /// that is neither dead, locked nor void.
        /// </summary>
        public bool IsValidCellForFootprint(int row, int col, FootprintDataVO footprint, Entity ignoreEntity)
        {
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(col, i, footprint);

                    Cell cell = GetCell(newRow, newCol);
                    if (cell == null || cell.IsDead() || cell.IsLocked || cell.IsVoidCell())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the draggable occupants under the occupied slots of the dragged entity's
        /// footprint at target. Entries already in the list are kept and count toward the result,
        /// and an occupant covering several slots is added once per slot.
        /// </summary>
        public bool GetAllSwappables(Entity dragged, Cell target, ref List<Entity> swappables)
        {
            var footprint = dataProvider.GetObjectFootPrint(dragged.gameObject.id);
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (!footprint.IsOccupied(i, j))
                    {
                        continue;
                    }
                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(target.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(target.column, i, footprint);

                    Cell c = GetCell(newRow, newCol);
                    if (c != null)
                    {
                        if (!c.IsEmpty() && c.GetOccupant() != dragged)
                        {
                            if (c.GetOccupant().gameObject.canDrag)
                            {
                                swappables.Add(c.GetOccupant());
                            }
                            else
                            {
                                // A single non-draggable occupant anywhere in the footprint
                                // cancels the swap: the list is emptied, including earlier
                                // entries, and false is returned.
                                swappables.Clear();
                                return false;
                            }
                        }
                    }
                }
            }
            return swappables.Count > 0;
        }

        public bool IsValidCell(int row, int column)
        {
            return IsValidRow(row) && IsValidColumn(column);
        }

        public bool IsValidRow(int row)
        {
            if (row >= rows || row < 0)
            {
                return false;
            }

            return true;
        }

        public bool IsValidColumn(int column)
        {
            if (column >= columns || column < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// After the bounds check, finds the cell by scanning the whole array for matching stored
        /// row and column, then returns its occupant.
        /// </summary>
        public Entity GetEntity(int row, int column)
        {
            if (IsValidCell(row, column))
            {
                Cell cell;
                var array = cells;
                int rows = array.GetLength(0);
                int columns = array.GetLength(1);
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        cell = array[i, j];
                        if (cell.row == row && cell.column == column)
                        {
                            return cell.GetOccupant();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves or first places an entity with its footprint rooted at row/column. Only an entity
        /// that already has a grid component can be refused; one without it is placed even over
        /// occupied cells.
        /// </summary>
        public bool PositionEntity(Entity entity, int row, int column, Entity ignoreEntity = null)
        {
            var footprint = dataProvider.GetObjectFootPrint(entity.gameObject.id);

            // ignoreEntity lets the caller pass the entity being moved, so its own current cells
            // do not block the new spot.
            bool failPlacement = IsFootprintOccupied(row, column, footprint, ignoreEntity) && entity.hasGrid;
            if (!failPlacement)
            {
                // The old footprint is cleared before the new one is set. In the reverse order,
                // removal would erase the entity from cells shared by the old and new positions.
                if (entity.hasGrid)
                {
                    if (entity.grid.cell != null)
                        RemoveWithFootprint(entity, entity.grid.cell.row, entity.grid.cell.column);
                }
                SetCellOccupancyForEntity(row, column, entity, footprint);
                if (OnPositionGridEntity != null)
                {
                    OnPositionGridEntity(entity);
                }

                // The tutorial is told "spawned_" plus the object ID only when the new root cell
                // is not dead.
                if (!entity.grid.cell.IsDead())
                {
                    TutorialSystem.Notify("spawned_" + entity.gameObject.id);
                }
            }

            return !failPlacement;
        }

        /// <summary>
        /// Looks up the footprint by the entity's game object ID, not from its footprint component.
        /// </summary>
        public void RemoveWithFootprint(Entity entity, int row, int col)
        {
            FootprintDataVO footprint = dataProvider.GetObjectFootPrint(entity.gameObject.id);
            RemoveWithFootprint(entity, row, col, footprint);
        }

        /// <summary>
        /// Returns the live internal list, so callers that modify it change the controller's dirty
        /// state.
        /// </summary>
        public List<Cell> GetDirtyCells()
        {
            return dirtyList;
        }

        /// <summary>
        /// Adds every cell that is not already present, so repeated calls do not duplicate entries.
        /// </summary>
        public void SetAllCellsDirty()
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    var c = GetCell(i, j);
                    if (c != null)
                    {
                        if (!dirtyList.Contains(c))
                        {
                            dirtyList.Add(GetCell(i, j));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marking dirty adds only the occupied, not-yet-dirty cells in the freshly computed 3x3
        /// area; the centre cell is among them only if it has an occupant.
        /// </summary>
        public void SetCellDirty(int row, int col, bool isDirty)
        {
            Cell cell = GetCell(row, col);
            if (cell == null)
            {
                return;
            }

            if (isDirty)
            {
                neighbourCells.Clear();
                GetAllNeighbourCells(cell, neighbourCells);
                // Neighbours are recomputed here instead of using the cell's cached list, so
                // occupancy changes since Initialize are reflected.
                dirtyList.AddRangeDistinct(neighbourCells);
            }
            else
            {
                if (dirtyList.Contains(cell))
                {
                    dirtyList.Remove(cell);
                }
            }
        }

        /// <summary>
        /// Unlike the row/column overload, it always adds the cell itself plus its neighbour list
        /// cached in Initialize.
        /// </summary>
        public void SetCellDirty(Cell cell, bool isDirty)
        {
            if (cell == null)
            {
                return;
            }
            if (isDirty)
            {
                dirtyList.AddDistinct(cell);
                dirtyList.AddRangeDistinct(cell.neighbourCells);
            }
            else
            {
                if (dirtyList.Contains(cell))
                {
                    dirtyList.Remove(cell);
                }
            }
        }

        public void ClearDirtyCells()
        {
            dirtyList.Clear();
        }

        /// <summary>
        /// Clears the output list, then checks all nine 3x3 slots around the cell, centre included.
        /// It keeps in-board cells that have an occupant and are not already dirty. When the centre
        /// cell is void it keeps none.
        /// </summary>
        private void GetAllNeighbourCells(Cell cell, List<Cell> neighbourCells)
        {
            if (cell == null)
            {
                return;
            }

            neighbourCells.Clear();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(cell.row, j, neighbourFootprintDataVo);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(cell.column, i, neighbourFootprintDataVo);
                    var target = GetCell(newRow, newCol);
                    if (target != null && target.GetOccupant() != null)
                    {
                        if (!dirtyList.Contains(target) && !cell.IsVoidCell())
                        {
                            neighbourCells.Add(target);
                        }
                    }
                }
            }
        }

        public bool IsCellDirty(Cell cell)
        {
            return dirtyList.Contains(cell);
        }

        /// <summary>
        /// Linear search by stored coordinates, unlike the Cell overload, which compares by
        /// reference.
        /// </summary>
        public bool IsCellDirty(int row, int col)
        {
            return dirtyList.Find(o => o.row == row && o.column == col) != null;
        }

        /// <summary>
        /// Walks each non-empty footprint slot. An occupied slot frees its cell only if this entity
        /// is the occupant, so a cell now held by another entity stays taken.
        /// </summary>
        public void RemoveWithFootprint(Entity entity, int row, int col, FootprintDataVO footprint)
        {
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(col, i, footprint);

                    var cell = GetCell(newRow, newCol);

                    if (cell != null)
                    {
                        if (footprint.IsOccupied(i, j) && !cell.IsEmpty())
                        {
                            if (cell.GetOccupant() == entity)
                            {
                                cell.SetOccupant(null);
                                AddEmptyCell(cell);
                            }
                        }
                        // Occupied and area-of-effect slots both carry the entity in the cell's
                        // footprintObjects, so both must drop it here.
                        if (footprint.IsOccupiedOrAreaOfEffect(i, j))
                        {
                            RemoveFootprintObject(entity, cell);
                        }
                        // Every touched cell becomes dirty, and MarkNeighbourCellsDirty spreads
                        // that to the connected group of occupied cells around it.
                        this.SetCellDirty(cell, true);
                        this.MarkNeighbourCellsDirty(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of RemoveWithFootprint: occupied slots set the occupant and leave emptyList, and
        /// occupied or area-of-effect slots add the entity to footprintObjects.
        /// </summary>
        private void SetCellOccupancyForEntity(int row, int col, Entity entity, FootprintDataVO footprint)
        {
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(col, i, footprint);

                    var cell = GetCell(newRow, newCol);

                    if (cell != null)
                    {
                        if (footprint.IsOccupied(i, j))
                        {
                            cell.SetOccupant(entity);
                            RemoveEmptyCell(cell);
                        }

                        if (footprint.IsOccupiedOrAreaOfEffect(i, j))
                        {
                            AddFootprintObject(entity, cell);
                        }

                        this.SetCellDirty(cell, true);
                        this.MarkNeighbourCellsDirty(cell);
                    }
                }
            }

            // The footprint anchor maps through the same transposed helpers to the entity's root
            // cell; if that falls off the board, grid.cell becomes null.
            var rootCellRow = MergeKingdomUtils.FootprintColToCartCoord(row, footprint.ColAnchor, footprint);
            var rootCellCol = MergeKingdomUtils.FootprintRowToCartCoord(col, footprint.RowAnchor, footprint);
            entity.grid.cell = GetCell(rootCellRow, rootCellCol);
        }

        /// <summary>
        /// Skips cells already listed, so emptyList never holds a cell twice.
        /// </summary>
        private void AddEmptyCell(Cell cell)
        {
            if (!emptyList.Contains(cell))
            {
                emptyList.Add(cell);
            }
        }

        private void RemoveEmptyCell(Cell cell)
        {
            if (emptyList.Contains(cell))
            {
                emptyList.Remove(cell);
            }
        }

        /// <summary>
        /// Breadth-first flood over the eight surrounding cells. It spreads only through occupied,
        /// non-void cells, so a whole connected cluster is marked dirty. For example, placing next
        /// to a chain of five occupied cells marks all five.
        /// </summary>
        private void MarkNeighbourCellsDirty(Cell cell)
        {
            Queue<Cell> queue = new Queue<Cell>();
            List<Cell> allVisited = new List<Cell>();

            // The start cell is only marked visited here; it is not marked dirty by this method,
            // so callers mark it themselves.
            allVisited.Add(cell);
            queue.Enqueue(cell);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                for (int j = 0; j < 3; j++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Plain row and column offsets of -1 to +1, not the footprint mapping,
                        // since this neighbourhood is symmetric.
                        Cell neighburCell = GetCell(current.row + j - 1, current.column + i - 1);
                        if (neighburCell != null)
                        {
                            if (neighburCell.IsVoidCell())
                            {
                                continue;
                            }

                            if (neighburCell.IsEmpty())
                            {
                                continue;
                            }

                            // The visited check keeps each cell from being queued twice and ends
                            // the loop once the cluster is exhausted.
                            if (!allVisited.Contains(neighburCell))
                            {
                                allVisited.Add(neighburCell);
                                queue.Enqueue(neighburCell);
                                SetCellDirty(neighburCell, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// footprintObjects is kept sorted by descending priority, so the first entry that is not
        /// ignore is the highest-priority other entity.
        /// </summary>
        public Entity GetHighestPriorityFootprintEntity(Cell cell, Entity ignore = null)
        {
            if (cell == null || cell.footprintObjects.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < cell.footprintObjects.Count; i++)
            {
                if (cell.footprintObjects[i] != ignore)
                {
                    return cell.footprintObjects[i];
                }
            }

            // Reached only when every entry equals ignore, so it returns the ignored entity
            // itself; callers that exclude it must compare the result again.
            return cell.footprintObjects[0];
        }

        public Entity GetHighestPriorityFootprintEntity(int row, int col, Entity ignore = null)
        {
            Cell cell = GetCell(row, col);
            return GetHighestPriorityFootprintEntity(cell, ignore);
        }

        /// <summary>
        /// Adds the entity at most once, then re-sorts by descending footprintPriority. List.Sort
        /// is not stable, so entities of equal priority may change order.
        /// </summary>
        public void AddFootprintObject(Entity entity, Cell cell)
        {
            if (cell == null || cell.footprintObjects.Contains(entity))
            {
                return;
            }

            cell.footprintObjects.Add(entity);
            cell.footprintObjects.Sort((Entity a, Entity b) =>
            {
                FootprintDataVO aFootprint = dataProvider.GetObjectFootPrint(a.gameObject.id);
                FootprintDataVO bFootprint = dataProvider.GetObjectFootPrint(b.gameObject.id);

                return -1 * aFootprint.footprintPriority.CompareTo(bFootprint.footprintPriority);
            });
        }

        public void RemoveFootprintObject(Entity entity, Cell cell)
        {
            if (cell == null || !cell.footprintObjects.Contains(entity))
            {
                return;
            }

            cell.footprintObjects.Remove(entity);
            cell.footprintObjects.Sort((Entity a, Entity b) =>
            {
                FootprintDataVO aFootprint = dataProvider.GetObjectFootPrint(a.gameObject.id);
                FootprintDataVO bFootprint = dataProvider.GetObjectFootPrint(b.gameObject.id);

                return -1 * aFootprint.footprintPriority.CompareTo(bFootprint.footprintPriority);
            });
        }

        /// <summary>
        /// Off-board coordinates are ignored here and read as unlocked in IsCellLocked.
        /// </summary>
        public void SetCellLocked(int row, int col, bool locked)
        {
            if (!IsValidCell(row, col))
            {
                return;
            }
            var cell = GetCell(row, col);
            cell.IsLocked = locked;
        }

        public bool IsCellLocked(int row, int col)
        {
            if (!IsValidCell(row, col))
            {
                return false;
            }
            var cell = GetCell(row, col);
            return cell.IsLocked;
        }

        /// <summary>
        /// Unlike IsCellLocked, these three expect in-board coordinates, since GetCell yields null
        /// otherwise.
        /// </summary>
        public bool IsCellDead(int row, int col)
        {
            var cell = GetCell(row, col);
            return cell.IsDead();
        }

        public bool IsVoidCell(int row, int col)
        {
            var cell = GetCell(row, col);
            return cell.IsVoidCell();
        }

        public bool IsHealingCell(int row, int col)
        {
            var cell = GetCell(row, col);
            return cell.isHealing;
        }

        /// <summary>
        /// Filters emptyList down to cells that are not ignore, not dead and not void; locked cells
        /// are not excluded.
        /// </summary>
        public List<Cell> GetAllEmptyCells(Cell ignore = null)
        {
            return emptyList.FindAll(o => o != ignore && !o.IsDead() && !o.IsVoidCell());
        }

        public Cell GetRandomEmptyCell(Cell ignore = null)
        {
            var emptyCells = GetAllEmptyCells(ignore);
            if (emptyCells.Count > 0)
            {
                // The integer overload of Random.Range excludes its upper bound, so the index is
                // always within the list.
                return emptyCells[Random.Range(0, emptyCells.Count)];
            }

            return null;
        }

        /// <summary>
        /// Uses the entity's footprint component and its row/col properties, and only removes it
        /// from footprintObjects; occupancy and emptyList are left unchanged.
        /// </summary>
        public void RemoveEntityFromEntityFootprint(Entity entity)
        {
            FootprintDataVO footprint = entity.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(entity.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, i, footprint);

                    var cell = GetCell(newRow, newCol);

                    if (cell != null)
                    {
                        RemoveFootprintObject(entity, cell);
                    }
                }
            }
        }

        public Cell GetClosestEmptyCellForFootprint(FootprintDataVO footprint, Cell cell, Entity ignoreEntity = null)
        {
            return GetClosestEmptyCellForFootprint(footprint, cell.row, cell.column, ignoreEntity);
        }

        /// <summary>
        /// Tries every board position as the footprint's anchor and keeps the nearest by squared
        /// distance to the start point that both fits and is unoccupied. It returns null if none
        /// qualifies.
        /// </summary>
        public Cell GetClosestEmptyCellForFootprint(FootprintDataVO footprint, int row, int column, Entity ignoreEntity = null)
        {
            Cell closestCell = null;
            float closestCellDistance = float.MaxValue;
            Vector2 startPos = new Vector2(row, column);

            // Column-major scan with a strict less-than keeps the first of equally near positions.
            // From (2,2), (3,2) at distance 1 is found before (2,3), so it wins.
            for (int i = 0; i < this.columns; i++)
            {
                for (int j = 0; j < this.rows; j++)
                {
                    Vector2 cellPos = new Vector2(j, i);
                    float distance = (startPos - cellPos).sqrMagnitude;
                    // The cheap distance test comes first, so the footprint checks run only for
                    // positions nearer than the best so far.
                    if (distance < closestCellDistance)
                    {
                        if (IsValidCellForFootprint(j, i, footprint, ignoreEntity))
                        {
                            if (!IsFootprintOccupied(j, i, footprint, ignoreEntity))
                            {
                                closestCell = GetCell(j, i);
                                closestCellDistance = distance;
                            }
                        }
                    }
                }
            }
            return closestCell;
        }

        /// <summary>
        /// Searches only emptyList, skipping dead cells; void and locked cells are not filtered.
        /// Ties go to the earlier entry in emptyList.
        /// </summary>
        public Cell GetClosestEmptyCellTutorial(int row, int column)
        {
            Cell closestCell = null;
            float closestCellDistance = float.MaxValue;
            Vector2 startPos = new Vector2(row, column);

            foreach (var cell in emptyList)
            {
                Vector2 cellPos = new Vector2(cell.row, cell.column);
                float distance = (startPos - cellPos).sqrMagnitude;

                if (distance < closestCellDistance)
                {
                    if (!cell.IsDead())
                    {
                        closestCell = cell;
                        closestCellDistance = distance;
                    }
                }
            }

            return closestCell;
        }

        /// <summary>
        /// Returns every in-board cell under a non-empty slot, area of effect included, based at
        /// the entity's row/col. A null entity gives an empty list.
        /// </summary>
        public List<Cell> GetAllCellsInEntityFootprint(Entity entity)
        {
            List<Cell> cellList = new List<Cell>();
            if (entity != null)
            {
                FootprintDataVO footprint = entity.footprint.footprint;
                for (int i = 0; i < footprint.Rows; i++)
                {
                    for (int j = 0; j < footprint.Cols; j++)
                    {
                        if (footprint.IsEmpty(i, j))
                        {
                            continue;
                        }
                        int currentRow = entity.row;
                        int currentColumn = entity.col;

                        int newRow = MergeKingdomUtils.FootprintColToCartCoord(currentRow, j, footprint);
                        int newCol = MergeKingdomUtils.FootprintRowToCartCoord(currentColumn, i, footprint);

                        var cell = GetCell(newRow, newCol);

                        if (cell != null)
                        {
                            cellList.Add(cell);
                        }
                    }
                }
            }
            return cellList;
        }

        /// <summary>
        /// Falls back to a list holding just this cell when no footprint entity covers it.
        /// </summary>
        public List<Cell> GetAllCellsInEntityFootprintByCell(Cell cell)
        {
            var entity = GetHighestPriorityFootprintEntity(cell.row, cell.column, null);
            if (entity == null)
            {
                List<Cell> c = new List<Cell>();
                c.Add(cell);
                return c;
            }
            return GetAllCellsInEntityFootprint(entity);
        }

        /// <summary>
        /// With no footprint entity on the cell, only this cell must be neither dead nor healing.
        /// </summary>
        public bool AreAllCellsInFootprintHealed(Cell cell)
        {
            var entity = GetHighestPriorityFootprintEntity(cell.row, cell.column, null);
            if (entity == null)
            {
                return !cell.IsDead() && !cell.isHealing;
            }
            return AreAllCellsInEntityFootprintHealed(entity);
        }

        /// <summary>
        /// Returns false for an entity with no grid component or no root cell. Otherwise only
        /// occupied slots are checked, and slots that fall off the board are skipped.
        /// </summary>
        public bool AreAllCellsInEntityFootprintHealed(Entity entity)
        {
            if (!entity.hasGrid || entity.grid.cell == null)
            {
                return false;
            }

            FootprintDataVO footprint = entity.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (!footprint.IsOccupied(i, j))
                    {
                        continue;
                    }
                    int currentRow = entity.row;
                    int currentColumn = entity.col;

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(currentRow, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(currentColumn, i, footprint);

                    var cell = GetCell(newRow, newCol);

                    if (cell != null)
                    {
                        if (cell.IsDead() || cell.isHealing)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks at every cell next to the piece's footprint, picks the adjacent expansion-granting
        /// entity with the highest priority, and layers it onto all the piece's cells as the
        /// override. If none is adjacent, any existing override is removed.
        /// </summary>
        public void UpdateExpansionPieceFootprint(Entity expansionPiece)
        {
            FootprintDataVO footprint = expansionPiece.footprint.footprint;
            Entity targetFootprintOwner = null;

            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }
                    int currentRow = expansionPiece.row;
                    int currentColumn = expansionPiece.col;

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(currentRow, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(currentColumn, i, footprint);

                    Cell checkCell = GetCell(newRow, newCol);
                    if (checkCell != null)
                    { 
                        Entity overrider = GetHighestPriorityFootprintEntityNearCell(expansionPiece, checkCell, expansionPiece);
                        // The first cell's result is taken as-is; later cells replace it only with
                        // a strictly higher priority, so ties keep the earlier find.
                        if (targetFootprintOwner == null)
                        {
                            targetFootprintOwner = overrider;
                        }
                        else if (targetFootprintOwner != null && overrider != null && 
                            overrider.footprint.footprint != null && overrider.footprint.footprint.footprintPriority > 
                                targetFootprintOwner.footprint.footprint.footprintPriority)
                        {
                            targetFootprintOwner = overrider;
                        }
                    }
                }
            }

            if (targetFootprintOwner != null)
            {
                //targetFootprintOwner = neighbour with a greater footprint priority, if a neighbour
                SetAllFootprintCellsToFootprint(expansionPiece, targetFootprintOwner);
                expansionPiece.footprint.currOverride = targetFootprintOwner;
            }
            else
            {
                RemoveFootprintOverride(expansionPiece);
            }
        }

        /// <summary>
        /// For one cell, finds the highest-priority entity that grants expansion on the four
        /// orthogonal neighbours lying outside the target's own footprint. Ties keep the first
        /// found.
        /// </summary>
        public Entity GetHighestPriorityFootprintEntityNearCell(Entity target, Cell targetCell, Entity ignoreEntity)
        {
            // With the 3x3 pattern both offsets are 1. Slot (0,1) maps to column + 1, (1,0) to row
            // - 1, (1,2) to row + 1 and (2,1) to column - 1, which are the right, up, down and
            // left neighbours.
            var columnOffset = offsetPattern.GetLength(0) / 2;
            var rowOffset = offsetPattern.GetLength(1) / 2;

            Entity entityToReturn = null;
            for (int i = 0; i < offsetPattern.GetLength(0); i++)
            {
                for (int j = 0; j < offsetPattern.GetLength(1); j++)
                {
                    if (offsetPattern[i, j] == 1)
                    {
                        int multIndexRow = offsetPattern.GetLength(0) - 1 - i;
                        int multIndexCol = offsetPattern.GetLength(1) - 1 - columnOffset;
                        int newRow = targetCell.row + j - rowOffset;
                        int newCol = targetCell.column + multIndexRow - multIndexCol;

                        var checkCell = GetCell(newRow, newCol);
                        if (checkCell != null)
                        {
                            if (!GetFootprintContainsCell(target, checkCell))
                            {
                                Entity overrideEntity = GetHighestPriorityFootprintEntity(checkCell, ignoreEntity);
                                // GetHighestPriorityFootprintEntity can return ignoreEntity itself
                                // when it is the only entry, hence the second comparison.
                                if (overrideEntity != null && overrideEntity != ignoreEntity)
                                {
                                    if (overrideEntity.footprint.footprint != null && overrideEntity.footprint.footprint.grantsExpansion)
                                    {
                                        if (entityToReturn == null)
                                        {
                                            entityToReturn = overrideEntity;
                                        }
                                        else if (overrideEntity.footprint.footprint.footprintPriority > entityToReturn.footprint.footprint.footprintPriority)
                                        {
                                            entityToReturn = overrideEntity;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return entityToReturn;
        }

        /// <summary>
        /// Adds priority to footprintObjects on every in-board, non-empty slot of the target's
        /// footprint; the sort in AddFootprintObject then places it by priority.
        /// </summary>
        public void SetAllFootprintCellsToFootprint(Entity target, Entity priority)
        {
            FootprintDataVO footprint = target.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(target.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(target.col, i, footprint);

                    var cell = GetCell(newRow, newCol);
                    if (cell != null)
                    {
                        AddFootprintObject(priority, cell);
                    }
                }
            }
        }

        /// <summary>
        /// No-op when there is no override. Otherwise it strips the override entity from the
        /// piece's cells and then clears currOverride.
        /// </summary>
        public void RemoveFootprintOverride(Entity target, bool force = false)
        {
            if (target.footprint.currOverride == null)
            {
                return;
            }

            FootprintDataVO footprint = target.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(target.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(target.col, i, footprint);

                    var cell = GetCell(newRow, newCol);
                    if (cell != null)
                    {
                        // Without force, cells also covered by another expansion piece keep the
                        // override, since that piece may still be relying on it.
                        if(force || !DoesAnotherEntityOccupyCell(cell, target))
                        { 
                            //check if the entity does not have a cell in its footprint on this cell
                            if (!GetFootprintContainsCell(target.footprint.currOverride, cell))
                            { 
                                // Reached only when the cell is not in the override entity's own
                                // footprint, so the entity's real coverage is never removed.
                                RemoveFootprintObject(target.footprint.currOverride, cell);
                            }
                        }
                    }
                }
            }

            target.footprint.currOverride = null;
        }

        /// <summary>
        /// Counts only expansion pieces in footprintObjects that are neither target nor target's
        /// current override. With a null target it always returns false.
        /// </summary>
        public bool DoesAnotherEntityOccupyCell(Cell cell, Entity target = null)
        {
            var entities = cell.footprintObjects.FindAll(delegate (Entity o)
            {
                if (target != null && o.footprint.footprint.expansionPiece)
                {
                    return o != target && o != target.footprint.currOverride;
                }

                return false;
            });

            return entities.Count > 0;
        }

        /// <summary>
        /// Compares coordinates of each in-board, non-empty footprint slot from the entity's
        /// row/col. An entity with no grid component or no root cell covers nothing.
        /// </summary>
        private bool GetFootprintContainsCell(Entity target, Cell targetCell)
        {
            if (!target.hasGrid || target.grid.cell == null)
            {
                return false;
            }

            FootprintDataVO footprint = target.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(target.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(target.col, i, footprint);

                    var cell = GetCell(newRow, newCol);
                    if (cell != null)
                    {
                        if (targetCell.row == cell.row && targetCell.column == cell.column)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public Entity GetFootprintEntityThatContainsCell(Cell cell, Entity ignoreEntity = null)
        {
            // Returns the first entity in the game pool's Footprint group whose footprint covers
            // the cell, in the group's enumeration order.
            foreach (var entity in Pools.sharedInstance.game.GetEntities(GameMatcher.Footprint))
            {
                if (entity == ignoreEntity || !entity.hasFootprint)
                {
                    continue;
                }

                if (GetFootprintContainsCell(entity, cell))
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a copy of the mask's grid, sized like the mask, where slots the target leaves
        /// empty but the mask occupies or affects stay at 0.
        /// </summary>
        public int[,] GetMaskedFootprint(FootprintDataVO mask, FootprintDataVO target)
        {
            int numTargetRows = target.footprint.GetLength(0);
            int numTargetCols = target.footprint.GetLength(1);

            int numMaskRows = mask.footprint.GetLength(0);
            int numMaskCols = mask.footprint.GetLength(1);

            // New int arrays are zero-filled, so the early returns below give a mask-sized grid of
            // zeros.
            int[,] maskedFootprint = new int[numMaskRows, numMaskCols];

            if (mask.isDefault || target.isDefault)
            {
                return maskedFootprint;
            }

            // A mask smaller than the target in either dimension also yields the zero grid.
            if (numMaskRows < numTargetRows || numMaskCols < numTargetCols)
            {
                return maskedFootprint;
            }

            for (int i = 0; i < mask.Rows; i++)
            {
                for (int j = 0; j < mask.Cols; j++)
                {
                    //ignore spaces not occupied or reserved by the target
                    if (target.IsEmpty(i, j) && mask.IsOccupiedOrAreaOfEffect(i, j))
                    {
                        continue;
                    }
                    // All other slots copy the mask's value. A slot that is 1 in the mask but
                    // empty in the target comes out 0; where the target is occupied, the mask's 1
                    // is kept.
                    maskedFootprint[i, j] = mask.footprint[i, j];
                }
            }
            return maskedFootprint;
        }

        /// <summary>
        /// When the covering footprint entity is also the cell's occupant, selecting requires its
        /// whole footprint to be healed. Otherwise only this cell must not be dead.
        /// </summary>
        public bool CanSelectCellEntity(Cell cell)
        {
            var e = GetFootprintEntityThatContainsCell(cell);
            if (e == cell.GetOccupant())
            {
                return AreAllCellsInEntityFootprintHealed(e);
            }

            return !cell.IsDead();
        }

        /// <summary>
        /// Locked cells then fail IsValidCellForFootprint, so nothing can be placed over them until
        /// unlocked.
        /// </summary>
        public void MarkAllFootprintCellsLockedForEntity(Entity target, bool locked)
        {
            if (!target.hasFootprint)
            {
                return;
            }

            FootprintDataVO footprint = target.footprint.footprint;
            for (int i = 0; i < footprint.Rows; i++)
            {
                for (int j = 0; j < footprint.Cols; j++)
                {
                    if (footprint.IsEmpty(i, j))
                    {
                        continue;
                    }

                    int newRow = MergeKingdomUtils.FootprintColToCartCoord(target.row, j, footprint);
                    int newCol = MergeKingdomUtils.FootprintRowToCartCoord(target.col, i, footprint);

                    var cell = GetCell(newRow, newCol);
                    if (cell != null)
                    {
                        cell.IsLocked = locked;
                    }
                }
            }
        }

        /// <summary>
        /// True for a dead cell with at least one in-board orthogonal neighbour that is not dead;
        /// diagonals are not checked.
        /// </summary>
        public bool IsCellDeadAndAdjentToHealedLand(Cell cell)
        {
            if (cell != null && cell.IsDead())
            {

                Cell right = GetCell(cell.row, cell.column + 1);
                Cell left = GetCell(cell.row, cell.column - 1);
                Cell bottom = GetCell(cell.row + 1, cell.column);
                Cell top = GetCell(cell.row - 1, cell.column);

                bool result = (right != null && !right.IsDead() && right.row < rows && right.column < columns) ||
                    (left != null && !left.IsDead() && left.row < rows && left.column < columns) ||
                    (bottom != null && !bottom.IsDead() && bottom.row < rows && bottom.column < columns) ||
                    (top != null && !top.IsDead() && top.row < rows && top.column < columns);

                return result;
            }
            return false;
        }

        /// <summary>
        /// The caller's list is both the result and the visited set, so entities already in it are
        /// treated as seen and not added again.
        /// </summary>
        public void GetAllNeighbours(Entity start, ref List<Entity> allVisited)
        {
            FindPathToEntity(start, ref allVisited);
        }

        /// <summary>
        /// Breadth-first search over entities connected through expansion pieces. The start entity
        /// is appended even if already present.
        /// </summary>
        private void FindPathToEntity(Entity current, ref List<Entity> allVisited)
        {
            Queue<Entity> queue = new Queue<Entity>();

            allVisited.Add(current);
            queue.Enqueue(current);

            while (queue.Count > 0)
            {
                Entity currentEntity = queue.Dequeue();
                FootprintDataVO fp = currentEntity.footprint.footprint;

                // Only expansion pieces spread the search. Entities that only grant expansion are
                // collected when reached but are not expanded from.
                if (fp.isDefault || !fp.expansionPiece)
                {
                    continue;
                }

                for (int i = 0; i < fp.Rows; i++)
                {
                    for (int j = 0; j < fp.Cols; j++)
                    {
                        if (fp.IsEmpty(i, j))
                        {
                            continue;
                        }
                        int newRow = MergeKingdomUtils.FootprintColToCartCoord(currentEntity.row, j, fp);
                        int newCol = MergeKingdomUtils.FootprintRowToCartCoord(currentEntity.col, i, fp);

                        //the cell this entity/footprint is on
                        Cell checkCell = GetCell(newRow, newCol);
                        if (checkCell != null)
                        {
                            // Both values are 1 for the 3x3 pattern, giving the same right, up,
                            // down and left offsets as GetHighestPriorityFootprintEntityNearCell.
                            int floorRow = UnityEngine.Mathf.FloorToInt((float)((this.offsetPattern.GetLength(0) / 2)));
                            int floorCol = UnityEngine.Mathf.FloorToInt((float)((this.offsetPattern.GetLength(1) / 2)));
                            for (int k = 0; k < offsetPattern.GetLength(0); k++)
                            {
                                for (int l = 0; l < offsetPattern.GetLength(1); l++)
                                {
                                    if (offsetPattern[k, l] == 1)
                                    {
                                        int multIndexRow = this.offsetPattern.GetLength(0) - 1 - k;
                                        int multIndexCol = this.offsetPattern.GetLength(1) - 1 - floorRow;
                                        int nr = checkCell.row + l - floorCol;
                                        int nc = checkCell.column + multIndexRow - multIndexCol;

                                        var checkForPathCell = GetCell(nr, nc);
                                        if (checkForPathCell != null)
                                        {
                                            if (!GetFootprintContainsCell(currentEntity, checkForPathCell))
                                            {
                                                // Neighbour cells inside the current entity's own
                                                // footprint were skipped above; for the rest, this
                                                // finds the first pool entity whose footprint covers
                                                // the cell.
                                                Entity entityOnCell = GetFootprintEntityThatContainsCell(checkForPathCell);
                                                if (entityOnCell != null)
                                                {
                                                    if (entityOnCell.footprint.footprint.expansionPiece || entityOnCell.footprint.footprint.grantsExpansion)
                                                    {
                                                        if(!fp.isDefault)
                                                        { 
                                                            if (!allVisited.Contains(entityOnCell))
                                                            {
                                                                allVisited.Add(entityOnCell);
                                                                queue.Enqueue(entityOnCell);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signature for OnPositionGridEntity, called with the entity just placed.
        /// </summary>
        public delegate void PositionEntityDelegate(Entity entity);
    }
}

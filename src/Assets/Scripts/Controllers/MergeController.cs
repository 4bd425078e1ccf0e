/*
 * Finds the connected group of same-id mergeable entities around a dropped entity and asks
 * DataProvider whether the group is large enough to merge. A successful Merge sets lockMerge,
 * starts a coroutine that tweens the group onto the drop position, then destroys it, spawns
 * results, dupes and leftovers through ActionController, saves, and clears the lock; a failed
 * attempt clears the lock at once. While the lock is set, further Merge calls return false.
 * Initialize must run before Merge, because DataProvider, ObjectFactory and IsoTransform are only
 * resolved there. MissionController receives CREATE, MERGE and MERGE_ACTION events, and
 * castle-piece or knight results also trigger a server save.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using System.Collections;
    using System.Collections.Generic;
    using Entitas;
    using Framework.IsoMath;
    using Framework.SceneAttach;
    using Framework.Services;
    using Data;
    using Rendering;
    using UnityEngine;
    using Grid;
    using Tracker;
    public class MergeController : IInitializeSystem
    {
        /// <summary>
        /// Neighbour offsets as (row, column) pairs, covering the four orthogonal cells only, so
        /// diagonal items never join a group; from cell (3,5) the checked cells are (4,5), (2,5),
        /// (3,6) and (3,4).
        /// </summary>
        public static readonly int[,] MERGE_FOOTPRINT = 
        {
            { 1, 0 },
            { -1, 0 },
            { 0, 1 },
            { 0, -1 }
        };

        private DataProvider dataProvider;
        private ObjectFactory objectFactory;
        private ActionController actionController;
        private IsoTransform isoTransform;
        private PersistenceManager persistenceManager;
        private WorldController worldController;
        private MissionController missionController;
        private GridRenderController gridRenderController;

        /// <summary>
        /// True from the start of a successful Merge until its coroutine has saved; it blocks
        /// overlapping merges while objects are still animating.
        /// </summary>
        public bool lockMerge { get; private set; }
        /// <summary>
        /// When true, every result spawn also gets a dupe, as long as the combo's dupe chance is
        /// above zero.
        /// </summary>
        public bool garanteeDupe = false;

        public MergeController(ActionController actionController, PersistenceManager persistenceManager, WorldController worldController, MissionController missionController, GridRenderController gridRenderController)
        {
            this.actionController = actionController;
            this.persistenceManager = persistenceManager;
            this.worldController = worldController;
            this.missionController = missionController;
            this.gridRenderController = gridRenderController;
        }

        public void Initialize()
        {
            // These services stay null until this runs, and Merge, CollectMergeables and
            // SpawnObjects all use them.
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            this.isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
        }

        /// <summary>
        /// The ignore entity is the one being dropped; the neighbour search skips it, and
        /// CollectMergeables appends it at the end. A true result only means the merge has started,
        /// since objects are destroyed and spawned about 0.3 s later in the coroutine.
        /// </summary>
        public bool Merge(int startRow, int startColumn, Entity ignore)
        {
            if (!this.lockMerge && ignore.gameObject.isMergeable)
            {
                // Set before collecting so no second merge can begin before AnimateAndExecuteMerge
                // releases it.
                this.lockMerge = true;
                string mergeId = ignore.gameObject.id;
                List<Entity> mergeables = this.CollectMergeables(mergeId, startRow, startColumn, ignore);
                bool missionMet = this.CanMerge(mergeables);
                if (missionMet)
                {
                    // Merge!
                    int mergeSize = mergeables.Count;
                    SceneAttachment.AttachCoroutine(
                        this.AnimateAndExecuteMerge(ignore.GetPosition(), mergeables, 0.3f, mergeId, mergeSize, startRow, startColumn));

                    // Tracking and the tutorial notification run immediately, before the animated
                    // merge has completed.
                    this.TrackMerge(mergeId, mergeSize);
                    this.NotifyTutorial();
                }
                else
                {
                    // Without this release, a failed attempt would leave lockMerge set and block
                    // every later merge.
                    this.lockMerge = false;
                }
                return missionMet;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Entities with a view move to mergePosition over duration, and the coroutine waits
        /// exactly that long so destruction happens after the tween ends. The lock is cleared only
        /// after the world has been rebuilt and saved.
        /// </summary>
        private IEnumerator AnimateAndExecuteMerge(Vector3 mergePosition, List<Entity> mergeables, float duration, string mergeId,
            int mergeSize, int mergeRow, int mergeColumn)
        {
            // Move game objects to merge position
            foreach (Entity mergeable in mergeables)
            {
                // Entities without a view are not tweened but are still destroyed below.
                if (mergeable.hasView)
                {
                    mergeable.MoveToPosition(mergePosition, duration, Easing.Functions.QuadraticEaseInOut);
                }
            }
            // Wait for the tween to end
            yield return new WaitForSeconds(duration);
            // Do merge!
            this.DestroyMergeableObjects(mergeables);
            this.SpawnObjects(mergeId, mergeSize, mergeRow, mergeColumn, mergePosition);
            // Save game on merge!
            UIDataContext.UpdateItemStatesForSelectedTab();
            this.persistenceManager.SavePlayerData();
            this.lockMerge = false;

            // The result type of this merge id decides whether the server copy is saved as well.
            var resultObjectData = this.dataProvider.GetMergeResultObject(mergeId);
            if (resultObjectData.objectType == GameObjectType.CASTLE_PIECE ||
                resultObjectData.objectType == GameObjectType.KNIGHT)
            {
                // Save the castle on server if one or more pieces are merged or if a knight was made.
                this.persistenceManager.SaveServerPlayerData();
            }
        }

        private void TrackMerge(string id, int mergeSize)
        {
            var data = this.dataProvider.GetObject(id);
            GameTracker.TrackMerge(data.objectType.ToString(), data.id, data.level, mergeSize);
        }

        private void NotifyTutorial()
        {
            var events = this.dataProvider.GetData<TutorialEvents>("tutorial_events");
            Framework.Tutorial.TutorialSystem.Notify(events.mergeSucc);
        }

        public bool CanMerge(List<Entity> mergeables)
        {
            // An empty list is never mergeable; otherwise the first entity's id stands for the
            // whole group, which holds because collection only adds entities whose id matches.
            return mergeables.Count > 0 &&
                this.dataProvider.CanMerge(mergeables[0].gameObject.id, mergeables.Count);
        }

        /// <summary>
        /// Searches outward from every occupied footprint cell of the item at (row, column), then
        /// appends ignore if it is mergeable, has the same id and was not already found. With a
        /// null ignore the neighbour search adds nothing, so the result is empty.
        /// </summary>
        public List<Entity> CollectMergeables(string id, int row, int column, Entity ignore = null)
        {
            List<Entity> mergeables = new List<Entity>();
            this.BuildMergeableFromFootprint(id, row, column, mergeables, ignore);

            if (ignore != null && !mergeables.Contains(ignore) && ignore.gameObject.isMergeable && string.Equals(ignore.gameObject.id, id))
            {
                mergeables.Add(ignore);
            }

            return mergeables;
        }

        private void BuildMergeableFromFootprint(string id, int row, int col, List<Entity> mergeables, Entity ignore)
        {
            FootprintDataVO footprint = this.dataProvider.GetObjectFootPrint(id);
            int rowHeight = footprint.Rows;

            // Walks footprint rows from the last array index down to 0, visiting only cells marked
            // non-zero.
            while (rowHeight-- > 0)
            {
                for (int colWidth = 0; colWidth < footprint.Cols; ++colWidth)
                {
                    if (footprint.footprint[rowHeight, colWidth] == 0)
                    {
                        continue;
                    }

                    // Flips the array row so the last footprint row maps onto grid row `row`; with
                    // Rows = 2, rowHeight 1 gives row and rowHeight 0 gives row + 1.
                    int gridRow = row + (footprint.Rows - (rowHeight + 1));
                    int gridCol = col + colWidth;
                    this.BuildMergeableList(id, gridRow, gridCol, mergeables, ignore);
                }
            }
        }

        /// <summary>
        /// Recursive depth-first flood fill over orthogonal neighbours. A neighbour joins when it
        /// has a cell and an entity, is mergeable, sits on a cell that is neither void nor dead,
        /// has the same id, and is neither ignore nor already listed. The Contains check keeps each
        /// entity listed once and ends the recursion.
        /// </summary>
        private void BuildMergeableList(string id, int row, int column, List<Entity> mergeables, Entity ignore)
        {
            for (int i = 0; i < MERGE_FOOTPRINT.GetLength(0); ++i)
            {
                int r = MERGE_FOOTPRINT[i, 0] + row;
                int c = MERGE_FOOTPRINT[i, 1] + column;
                Cell cell = this.worldController.GetCell(r, c);
                Entity entity = this.worldController.GetEntityAt(r, c);

                if (entity != null && cell != null &&
                    entity.hasGameObject && entity.gameObject.isMergeable &&
                    !cell.IsVoidCell() &&
                    ignore != null && entity != ignore && !mergeables.Contains(entity) &&
                    string.Equals(id, entity.gameObject.id) && !cell.IsDead())
                {
                    mergeables.Add(entity);
                    // Continues the search from the newly added neighbour, so a chain of matching
                    // items joins even when it is not next to the start cell.
                    this.BuildMergeableList(id, r, c, mergeables, ignore);
                }
            }
        }

        /// <summary>
        /// Entities placed on the grid have their footprint, overrides and cell render cleared, are
        /// removed from the world, and unlock their cell before the entity is destroyed; entities
        /// off the grid are only destroyed.
        /// </summary>
        public void DestroyMergeableObjects(List<Entity> mergeables)
        {
            foreach (var mergeable in mergeables)
            {
                if (mergeable.hasGrid)
                {
                    if (mergeable.hasFootprint)
                    {
                        this.worldController.RemoveEntityFromEntityFootprint(mergeable);
                        this.worldController.RemoveFootprintOverride(mergeable, true);
                        this.gridRenderController.SetGridCellDefaultRenderForFootprint(mergeable, true);
                    }
                    this.worldController.RemoveEntity(mergeable);
                    if (mergeable.grid.cell != null)
                    {
                        mergeable.grid.cell.IsLocked = false;
                    }
                }
                this.objectFactory.DestroyGameEntity(mergeable);
            }
            // Have grid cell controllers update their appearance.
            this.gridRenderController.CheckAllEntityOverrides();
        }

        /// <summary>
        /// Result count, leftovers and the bonus flag are all derived from mergeSize by
        /// DataProvider. Results are spawned only when combo data with a non-empty mergeId exists,
        /// while leftovers, mission events and the merge sound happen in every case.
        /// </summary>
        public void SpawnObjects(string mergeId, int mergeSize, int row, int column, Vector3 mergePos)
        {
            ObjectDataVO mergeableData = this.dataProvider.GetObject(mergeId);
            MergeCombo mergeFXData = this.dataProvider.GetMergeComboData(mergeId);
            int mergeResultCount = this.dataProvider.GetMergeResultCount(mergeSize);
            if (mergeFXData != null && !string.IsNullOrEmpty(mergeFXData.mergeId))
            {
                // Spawn the merged object(s)
                bool isDiscovered = !this.dataProvider.HasDiscoveredItem(mergeFXData.resultId);
                float dupeChance = isDiscovered ? mergeFXData.dupeChanceOnDiscovery : mergeFXData.dupeChanceDefault;
                ObjectDataVO mergeResultData = this.dataProvider.GetObject(mergeFXData.resultId);
                for (int i = 0; i < mergeResultCount; ++i)
                {
                    // Rolled once per result: a dupeChance of 0.25 gives each spawn about a
                    // one-in-four chance of an extra dupe, and garanteeDupe forces it only when
                    // the chance is above zero.
                    bool dupe = Random.Range(0.0f, 1.0f) < dupeChance ||  (this.garanteeDupe && dupeChance > 0);
                    if (dupe)
                    {
                        // spawn extra dupe
                        this.SpawnDupe(mergeResultData, row, column, mergeId);
                    }
                    // Each iteration spawns one result and also runs the source item's
                    // actionOnMerge, so that action runs mergeResultCount times.
                    this.DoSpawnAction(mergeResultData, row, column, mergeId);
                    this.actionController.HandleAction(
                        mergeableData.actionOnMerge, 
                        row, column, 
                        this.isoTransform.CartToIsoCenter(row, column));
                }

                // Notify that we created x amount of item y
                this.missionController.HandleMissionEvent(Data.MissionType.CREATE, mergeResultCount, mergeResultData.id,
                        mergeResultData.objectType, mergePos);
            }

            // Leftovers are fresh copies of the merged item itself, spawned on the same cell.
            int mergeLeftovers = this.dataProvider.GetMergeLeftover(mergeSize);
            if (mergeableData != null)
            {
                // Spawn the leftovers
                for (int i = 0; i < mergeLeftovers; ++i)
                {
                    this.DoSpawnAction(mergeableData, row, column, mergeId);
                }
            }
            // Show the floating text that we got a bonus
            if (this.dataProvider.IsBonusMerge(mergeSize))
            {
                this.objectFactory.ShowFloatingTextInWorld("Bonus!", mergePos, 2.0f, Color.white,
                    65f,
                    100f,
                    LeanTweenType.linear, "floatingText");
            }

            // Notify a merge was done
            this.missionController.HandleMissionEvent(Data.MissionType.MERGE, mergeSize, mergeId,
                mergeableData.objectType, mergePos);
            // MERGE counts merged entities, while MERGE_ACTION counts one per merge, whatever its
            // size.
            this.missionController.HandleMissionEvent(Data.MissionType.MERGE_ACTION, 1, mergeId, 
                mergeableData.objectType, mergePos);

            // Play sound
            this.actionController.HandleAction(this.dataProvider.GetMergeComboAudioAction(mergeId), 
                row, column, this.isoTransform.CartToIsoCenter(row, column));
        }

        /// <summary>
        /// Builds a SPAWN action for one item centred on the cell, using the merge id's FX, and
        /// hands it to ActionController.
        /// </summary>
        private void DoSpawnAction(ObjectDataVO objectData, int row, int column, string mergeId)
        {
            ActionData action = new ActionData();
            action.type = ActionType.SPAWN;
            action.resultCount = 1;
            action.id = "merge_result";
            action.resultId = objectData.id;
            action.resultFX = this.dataProvider.GetFXIdForMergeId(mergeId);

            Vector2 pos = this.isoTransform.CartToIsoCenter(row, column);
            this.actionController.HandleAction(action, row, column, pos);
        }

        /// <summary>
        /// Same as DoSpawnAction, but it sends a SPAWN_DUPE action under a different action id.
        /// </summary>
        private void SpawnDupe(ObjectDataVO objectData, int row, int column, string mergeId)
        {
            ActionData action = new ActionData();
            action.type = ActionType.SPAWN_DUPE;
            action.resultCount = 1;
            action.id = "dupe_merge";
            action.resultId = objectData.id;
            action.resultFX = this.dataProvider.GetFXIdForMergeId(mergeId);

            Vector2 pos = this.isoTransform.CartToIsoCenter(row, column);
            this.actionController.HandleAction(action, row, column, pos);
        }
    }
}

/*
 * Runs repeating timed actions on grid entities as an Entitas initialize and execute system.
 * Initialize looks up the DataProvider and clamps each container's pending loop count to its
 * capacity. Each frame, Execute counts down every eligible entity's timer and turns an expiry into
 * one more pending loop. It then fires the object's timeout action once per pending loop, unless
 * the entity's container is full, and restarts the timer. Both paths share CapContainer, and
 * Initialize must set dataProvider before Execute can look up object data.
 */
using Entitas;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {
    public class TimedActionController : IInitializeSystem, IExecuteSystem {
        private DataProvider dataProvider;
        private ActionController actionController;

        public TimedActionController(ActionController actionController) {
            this.actionController = actionController;
        }

        public void Initialize() {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            CapContainers();
        }

        public void CapContainers() {
            Entity[] entities = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid, GameMatcher.TimedAction, GameMatcher.ObjectContainer)).GetEntities();
            foreach (Entity entity in entities) {
                CapContainer(entity);
            }
        }

        /// <summary>
        /// Clamps pending loops to the container's maxSize, so 5 loops with a maxSize of 3 become
        /// 3. Entities that lack a component or a cell, or whose action is disabled, are left as
        /// they are.
        /// </summary>
        private void CapContainer(Entity entity) {
            if(!entity.hasGameObject || !entity.hasGrid || !entity.hasTimedAction || !entity.hasObjectContainer) {
                return;
            }

            if(entity.grid.cell != null && entity.timedAction.enabled) {
                int remainingLoops = entity.timedAction.loops;
                int containerCap = entity.objectContainer.maxSize;

                entity.timedAction.loops = Mathf.Clamp(remainingLoops, 0, containerCap);
            }
        }

        public void Execute() {
            Entity[] entities = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid, GameMatcher.TimedAction,GameMatcher.EntityIsHealed)).
                GetEntities();

            foreach (Entity entity in entities) {
                // The countdown uses TimeController's clock. It pauses while the cell is healing
                // or dead, while the action is disabled, or while ConnectionManager reports no
                // connection.
                if (entity.grid.cell != null && entity.timedAction.enabled && !entity.grid.cell.isHealing
                    && !entity.grid.cell.IsDead() && ConnectionManager.IsConnected()) {
                    entity.timedAction.targetTime -= TimeController.deltaTime;
                    if (entity.hasTimedAction) {

                        // Runs on expiry or when loops are already pending, so leftover loops are
                        // spent before the timer runs out.
                        if (entity.timedAction.targetTime <= 0 || entity.timedAction.loops > 0) {
                            ObjectDataVO objectData = dataProvider.GetObject(entity.gameObject.id);

                            // Capping happens before the expiry increment. With a maxSize of 2 and
                            // 4 pending loops, an expiring timer leaves 3 loops to run.
                            CapContainer(entity);

                            if (entity.timedAction.targetTime <= 0) {
                                entity.timedAction.loops++;
                            }

                            if(objectData.objectType == GameObjectType.TIME_CHEST && objectData.HCunlockCost > 0) {
                                GameTracker.TrackChest("timed_bundle", "change", objectData.id, "null");
                            }
                            else if(objectData.objectType == GameObjectType.CHEST && objectData.HCunlockCost > 0) {
                                GameTracker.TrackChest("premium", "change", objectData.id, "null");
                            }

                            if (!entity.hasObjectContainer || (entity.hasObjectContainer && !entity.objectContainer.IsFull())) {
                                // The count is read once, so the action fires exactly that many
                                // times, and nothing fires when the container is already full.
                                for (int i = 0, count = entity.timedAction.loops; i < count; i++) {
                                    if (entity.hasView && entity.hasGrid && entity.hasGameObject && objectData.id == entity.gameObject.id) {
                                        actionController.HandleAction(objectData.actionOnTimeout, entity.grid.cell, entity.GetPosition(), entity);
                                    }
                                }
                            }

                            // The timer restarts from a fresh actionTimeoutDuration value and
                            // loops return to zero even if the container was full; a full
                            // container then switches the action off.
                            if (entity.hasTimedAction && objectData.id == entity.gameObject.id) {
                                entity.timedAction.targetTime = objectData.actionTimeoutDuration.GetRange();
                                entity.timedAction.initTime = entity.timedAction.targetTime;
                                entity.timedAction.loops = 0;

                                if (entity.hasObjectContainer && entity.objectContainer.IsFull()) {
                                    entity.timedAction.enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

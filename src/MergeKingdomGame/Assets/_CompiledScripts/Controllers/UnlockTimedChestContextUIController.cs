/*
 * Shows an unlock prompt with name, loot preview and target time over a tapped entity that has a
 * timed action, when the data provider allows it, and the prompt's callback starts that entity's
 * timed action. Each Execute first checks whether any timed chest's timed action is enabled. It
 * then gives every other idle chest a "keyIcon" context UI when none is unlocking, and removes
 * that UI when one is. Taps and drag starts close the previous selection's UI when it was a
 * TIME_CHEST. Initialize must run before taps reach TryShowUnlockContextHUD.
 */
using System;

using UnityEngine;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;

namespace BrataRen.MergeKingdom.Controllers
{
    public class UnlockTimedChestContextUIController : IInitializeSystem, IExecuteSystem, TapHandler, DragHandler
    {
        ContextUIController contextUIController;

        DataProvider dataProvider;
        DraneDex draneDex;

        /// <summary>
        /// Entity last tapped; set to null when a drag starts and after an unlock starts, so the
        /// callback acts on whatever is selected at press time.
        /// </summary>
        Entity selected;

        /// <summary>
        /// Written only by Execute, so TryShowUnlockContextHUD sees the value from the most recent
        /// frame and false before the first Execute.
        /// </summary>
        bool isTimedChestBeingUnlocked;

        public UnlockTimedChestContextUIController(ContextUIController contextUIController)
        {
            this.contextUIController = contextUIController;
        }

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            if (selected != null && selected.hasGameObject && selected.gameObject.type == GameObjectType.TIME_CHEST)
            {
                contextUIController.DisableContextUI(selected.transform);
            }

            // Any tap replaces the selection, even a null or non-chest entity, and
            // TryShowUnlockContextHUD then simply shows nothing.
            selected = tapped;
            TryShowUnlockContextHUD();

            return false;
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            if (selected != null && selected.hasGameObject && selected.gameObject.type == GameObjectType.TIME_CHEST)
            {
                contextUIController.DisableContextUI(selected.transform);
            }

            selected = null;

            return false;
        }

        public bool Drag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }

        public void Initialize()
        {
            dataProvider = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<BrataRen.Framework.GUI.DraneDex>();
        }

        void TryShowUnlockContextHUD()
        {
            // Blocking on isTimedChestBeingUnlocked keeps a second unlock from starting while any
            // chest's timed action is enabled.
            if (selected != null && selected.hasGameObject && selected.hasTimedAction && dataProvider.CanShowUnlockContextHUD(selected.gameObject.id) && !isTimedChestBeingUnlocked)
            {
                ObjectDataVO objectData = dataProvider.GetObject(selected.gameObject.id);
                LootPreviewDataVO lootData = dataProvider.GetLootPreview(selected.gameObject.id);

                UnlockTimedChestContextUI contextUI = contextUIController.AssignContextUI<UnlockTimedChestContextUI>("unlockTimedChest", selected.transform);
                contextUI.AddCallback(UnlockSelectedEntity, null, true);
                contextUI.SetName(objectData.displayName);
                contextUI.ShowPreview(lootData);
                contextUI.SetTime(selected.timedAction.targetTime);
            }
        }

        /// <summary>
        /// Picks the entity from the selected field and uses the transform argument only to disable
        /// the UI.
        /// </summary>
        void UnlockSelectedEntity(object data, UnityEngine.Transform selectedTr)
        {
            if (selected != null && selected.hasTimedAction)
            {
                ObjectDataVO objectData = dataProvider.GetObject(selected.gameObject.id);
                if (objectData.objectType.Equals(GameObjectType.TIME_CHEST) && objectData.HCunlockCost > 0)
                {
                    BrataRen.MergeKingdom.Tracker.GameTracker.TrackChest("timed_bundle", "unlock_started", objectData.id, "null");
                }

                // Enabling the timed action makes the next Execute see an unlock in progress,
                // which hides key icons on every other chest.
                selected.timedAction.enabled = true;
                contextUIController.DisableContextUI(selectedTr);
                selected = null;
            }
        }

        public bool IsTimedChestBeingUnlocked()
        {
            // Returns true at the first chest with an enabled timed action, and false when none
            // match or the query is empty.
            var entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.TimedAction, GameMatcher.TimedChest));
            foreach (var tmpEntity in entities)
            {
                if (tmpEntity.timedAction.enabled)
                {
                    return true;
                }
            }

            return false;
        }

        public void Execute()
        {
            // Computed before the loop so every chest in this frame is handled against the same
            // state.
            isTimedChestBeingUnlocked = IsTimedChestBeingUnlocked();

            var entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.TimedAction, GameMatcher.TimedChest));
            foreach (var tmpEntity in entities)
            {
                // The selected chest is skipped so its unlock prompt is not replaced by a key
                // icon. Chests already unlocking are skipped too. Example: with idle chests A and
                // B and A's action enabled, A is skipped and B's UI is disabled.
                if (tmpEntity != selected && !tmpEntity.timedAction.enabled)
                {
                    // Entities without a grid always pass, and those with one pass only if their
                    // cell is not dead.
                    if (!tmpEntity.hasGrid || tmpEntity.hasGrid && !tmpEntity.grid.cell.IsDead())
                    {
                        if (!isTimedChestBeingUnlocked)
                            contextUIController.AssignContextUI("keyIcon", tmpEntity.transform);
                        else
                            contextUIController.DisableContextUI(tmpEntity.transform);
                    }
                }
            }
        }
    }
}

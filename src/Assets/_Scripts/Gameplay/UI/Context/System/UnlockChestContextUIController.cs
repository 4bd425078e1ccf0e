/*
 * Shows and runs the unlock popup for chests on the map. Tap and drag input decide which entity is
 * selected: a tap-up selects the tapped entity and tries to show the popup, while a drag start
 * hides it and clears the selection. The popup's callback either spends hard currency and runs the
 * chest's unlock action through ActionController, or opens the gem shop when the player cannot
 * pay. Services are resolved in Initialize, which must run before any tap reaches this handler.
 */
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;
using BrataRen.MergeKingdom.UI.Context;

namespace BrataRen.MergeKingdom.Controllers
{
    public class UnlockChestContextUIController : IInitializeSystem, TapHandler, DragHandler
    {
        private ContextUIController contextUIController;
        private ActionController actionController;
        private UnlockTimedChestContextUIController unlockTimedChestContextUIController;
        private DataProvider dataProvider;
        private DraneDex draneDex;

        /// <summary>
        /// The entity last tapped, whose popup may be open. The unlock callback acts on this
        /// entity, not on the transform it is passed.
        /// </summary>
        private Entity selected;

        public UnlockChestContextUIController(ContextUIController contextUIController, ActionController actionController, UnlockTimedChestContextUIController unlockTimedChestContextUIController)
        {
            this.contextUIController = contextUIController;
            this.actionController = actionController;
            this.unlockTimedChestContextUIController = unlockTimedChestContextUIController;
        }

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            // Every input handler here returns false, whatever it does with the selection.
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            // Only a regular CHEST selection has its popup disabled before the new tap is handled.
            if(selected != null && selected.hasGameObject && selected.gameObject.type.Equals(GameObjectType.CHEST))
            {
                contextUIController.DisableContextUI(selected.transform);
            }

            this.selected = tapped;
            TryShowUnlockContextHUD();
            return false;
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            if (selected != null && selected.hasGameObject && selected.gameObject.type.Equals(GameObjectType.CHEST))
            {
                contextUIController.DisableContextUI(selected.transform);
            }

            this.selected = null;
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
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        }

        private void TryShowUnlockContextHUD()
        {
            if (selected != null && selected.hasGameObject)
            {
                // First condition for both Chest types:
                bool isInMap = dataProvider.CanShowUnlockContextHUD(selected.gameObject.id);

                // A timed chest qualifies only while its timed action is disabled, it passes the
                // map check, and the timed-chest controller reports an unlock in progress.
                bool isRegenerateCandidate = selected.gameObject.type == GameObjectType.TIME_CHEST
                    && selected.hasTimedAction
                    && !selected.timedAction.enabled
                    && isInMap
                    && unlockTimedChestContextUIController.IsTimedChestBeingUnlocked();

                bool isNormalChest = selected.gameObject.type == GameObjectType.CHEST && isInMap;

                if (isNormalChest || isRegenerateCandidate)
                {
                    ObjectDataVO objectData = dataProvider.GetObject(selected.gameObject.id);
                    LootPreviewDataVO loot = dataProvider.GetLootPreview(selected.gameObject.id);

                    UnlockChestContextUI unlockChestUI = contextUIController.AssignContextUI<UnlockChestContextUI>("unlockChest", selected.transform);
                    // The popup's button calls UnlockSelectedEntity.
                    unlockChestUI.AddCallback(UnlockSelectedEntity);
                    unlockChestUI.SetName(objectData.displayName);
                    unlockChestUI.SetPrice(objectData.HCunlockCost.ToString());
                    unlockChestUI.ShowPreview(loot);
                    
                    unlockChestUI.SetChestType(objectData.objectType);
                }
            }
        }

        private void UnlockSelectedEntity(object data, Transform selected)
        {
            if (this.selected != null)
            {
                ObjectDataVO objectData = dataProvider.GetObject(this.selected.gameObject.id);
                // Affordability is checked against the chest's own HCunlockCost. Chests with zero
                // cost still unlock but skip the chest tracking below.
                if (dataProvider.HasHC(objectData.HCunlockCost))
                {
                    if (objectData.objectType.Equals(GameObjectType.CHEST) && objectData.HCunlockCost > 0)
                    {
                        GameTracker.TrackChest("premium", "unlock", objectData.id, "null");
                    }
                    else if (objectData.objectType.Equals(GameObjectType.TIME_CHEST) && objectData.HCunlockCost > 0)
                    {
                        GameTracker.TrackChest("timed_bundle", "unlock", objectData.id, "null");
                    }
                    // The unlock action runs before the currency is deducted and the spend is
                    // tracked.
                    actionController.HandleAction(objectData.actionOnUnlock, this.selected, this.selected);
                    dataProvider.AddHardCurrency(-1 * objectData.HCunlockCost);
                    EconomyTracker.TrackSpend("gem", "unlock_chest", objectData.HCunlockCost, objectData.objectType.ToString(), objectData.id, objectData.level);
                }
                else
                {
                    // If the player can't pay, the popup closes and the currency shop opens on its
                    // gem packs.
                    contextUIController.DisableContextUI(this.selected.transform);
                    draneDex.ChangeState("currency_shop_popup");
                    ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
                    EconomyTracker.TrackStoreFunnel("storeOpen", "null", "unlock_chest");
                }
            }
        }
    }
}

/*
 * Keeps each 30-day gem chest's look and context UI in step with its pack value, and lets the
 * player tap an empty chest to reach the gem-pack shop. Every Execute scans the chest entities and
 * acts only when a chest crosses between FULL (pack value above zero) and EMPTY. On that change it
 * swaps the prefab to containerStates[0] or [1] and reassigns the context UI. Tapping a chest
 * whose pack value is exactly zero makes it the one selected chest. A selected chest gets the big
 * empty UI with days left, a renew button and a timer refreshed each frame. Initialize must run
 * before Execute, because the services are fetched there.
 */
using BrataRen.MergeKingdom.Rendering;
using Entitas;
using UnityEngine;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace BrataRen.MergeKingdom.Controllers
{
    public class GemChest30DayController:IInitializeSystem, IExecuteSystem, TapHandler
    {
        ActionController actionController;
        ContextUIController contextUiController;
        /// <summary>
        /// The single chest showing the big empty UI, or null; at most one chest is selected at a
        /// time.
        /// </summary>
        Entity selected;

        ObjectFactory objectFactory;
        DataProvider dataProvider;
        DraneDex draneDex;

        public GemChest30DayController(ActionController actionController, ContextUIController contextUiController)
        {
            this.actionController = actionController;
            this.contextUiController = contextUiController;
        }

        public void Initialize()
        {
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        }

        public void Execute()
        {
            UpdateGemChestStateAndPrefab();

            UpdateSelectedContextUI();
        }

        void UpdateGemChestStateAndPrefab()
        {
            Entity[] chestEntities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.GemChest30Day));

            foreach (var entity in chestEntities)
            {
                // Comparing against the stored state means the prefab reload and UI assignment
                // happen once per change, not every frame. For example, a pack value falling from
                // 5 to 0 moves FULL to EMPTY once and loads containerStates[1].p.
                if (entity.gemChest30Day.currentPackValue > 0
                    && entity.gemChest30Day.gemChestState != GEM_CHEST_STATE.FULL)
                {
                    entity.gemChest30Day.gemChestState = GEM_CHEST_STATE.FULL;
                    ObjectDataVO chestObject = dataProvider.GetObject(entity.gameObject.id);
                    SetChestPrefab(entity, chestObject.containerStates[0].p);
                    UpdateGemChestContextUI(entity);
                }
                else if (entity.gemChest30Day.currentPackValue <= 0
                    && entity.gemChest30Day.gemChestState != GEM_CHEST_STATE.EMPTY)
                {
                    entity.gemChest30Day.gemChestState = GEM_CHEST_STATE.EMPTY;
                    ObjectDataVO chestObject = dataProvider.GetObject(entity.gameObject.id);
                    SetChestPrefab(entity, chestObject.containerStates[1].p);
                    UpdateGemChestContextUI(entity);
                }
            }
        }

        void UpdateSelectedContextUI()
        {
            if(selected!=null&&
                selected.hasGemChest30Day)
            {
                if(selected.hasGemChest30Day)
                {
                    // Returns null when no GemChest30DayContextUI is on the chest, so the timer is
                    // only set when the big UI exists.
                    var contextUI = contextUiController.GetContextUI<GemChest30DayContextUI>(selected.transform);

                    if(contextUI!=null)
                    {
                        // Assumes the selected chest also carries a timedAction component.
                        contextUI.SetTimer(selected.timedAction.targetTime, selected.timedAction.initTime);
                    }
                }
                else
                {
                    Unselect();
                }
            }

        }
			
		#region TapHandler

		public bool TapDown(UnityEngine.Vector2 touchPos, Entity tapped) {
            return false;
		}

        public bool TapUp(UnityEngine.Vector2 touchPos, Entity tapped) {
            if(tapped != null&&
                tapped.hasGemChest30Day)
            {
                // Only an exact zero selects. Tapping a chest with packs left leaves the selection
                // unchanged, and tapping anything else unselects.
                if(tapped.gemChest30Day.currentPackValue == 0)
                {
                    // The previous chest is released first so it drops back to the small UI before
                    // the new one takes the big UI.
                    Unselect();
                    selected = tapped;
                    UpdateGemChestContextUI(selected);
                }
            }
            else
            {
                Unselect();
            }

            return false;
        }
        #endregion

        void Unselect()
        {
            if(selected!=null)
            {
                var localSelected = selected;
                // Cleared before the update so UpdateGemChestContextUI sees selected != entity and
                // assigns the small UI.
                selected = null;
                UpdateGemChestContextUI(localSelected);

            }

        }

        /// <summary>
        /// FULL gets the full UI. EMPTY gets the big UI when selected and the small UI otherwise.
        /// Any other state assigns nothing.
        /// </summary>
        void UpdateGemChestContextUI(Entity entity)
        {
            if(entity!=null&&
                entity.hasGemChest30Day)
            {
                if(entity.gemChest30Day.gemChestState == GEM_CHEST_STATE.FULL)
                {
                    contextUiController.AssignContextUI("gemChest30Full",entity.transform);
                }
                else if(entity.gemChest30Day.gemChestState == GEM_CHEST_STATE.EMPTY && selected == entity)
                {
                    var contextUI = contextUiController.AssignContextUI<GemChest30DayContextUI> ("gemChest30EmtptyBig", entity.transform);

                    contextUI.SetDay(entity.gemChest30Day.dayLeft);
                    contextUI.SetRenewCallback(OnRenewButton);
                }
                else if(entity.gemChest30Day.gemChestState==GEM_CHEST_STATE.EMPTY&&selected!=entity)
                {
                    contextUiController.AssignContextUI("gemChest30EmptySmall",entity.transform);
                }
            }
        }

        void SetChestPrefab(Entity entity, string prefabPath)
        {
            // The position is saved because unloading and reloading the prefab does not keep it
            // here.
            UnityEngine.Vector3 pos = entity.GetPosition();

            entity.isDirtyObject = true;
            objectFactory.UnloadPrefab(entity);
            objectFactory.LoadPrefab(entity, prefabPath, objectFactory.gridObjectLayerRoot, true);

            entity.SetPosition(pos);

        }

        void OnRenewButton()
        {
            // Opens the currency shop scrolled to gem packs and records a store-open funnel event.
            // It then unselects so the chest returns to the small UI.
            draneDex.ChangeState("currency_shop_popup");

            ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
            EconomyTracker.TrackStoreFunnel("storeOpen", "null", "gem_chest_30_day", -1);

            Unselect();

        }
    }
}

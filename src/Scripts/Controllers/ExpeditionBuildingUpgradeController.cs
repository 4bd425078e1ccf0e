/*
 * Runs the tap and drag handling for the single expedition-building entity: it opens the
 * building's detail panel, fills the panel's UI data keys, and carries out paid upgrades. The
 * building entity is found through WorldController and cached in _eb_instance; it is looked up
 * again whenever the cache is empty or has lost its game object. SetExpeditionBuildingState sets
 * the building's resting context UI: an upgrade marker or an idle marker. It runs on Initialize,
 * after every heal or grid-position event, and whenever the panel is dismissed by a tap elsewhere
 * or a drag start. UpgradeExpeditionBuilding is registered as the panel's callback each time the
 * panel is shown.
 */
using ActionDataVO = BrataRen.MergeKingdom.Data.ActionData;
using ExpeditionBuildingDataVO = BrataRen.MergeKingdom.Data.ExpeditionBuildingData;
using GameConfigVO = BrataRen.MergeKingdom.Data.GameConfig;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ExpeditionBuildingUpgradeController : TapHandler, DragHandler, Entitas.IInitializeSystem
    {
        /// <summary>
        /// Cached building entity; read it only through expeditionBuilding, which refreshes the
        /// cache when needed.
        /// </summary>
        private Entitas.Entity _eb_instance;
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private PlayerData playerData;
        private Entitas.Entity expeditionBuilding
        {
            get
            {
                // Looks the building up again when nothing is cached or the cached entity no
                // longer has a game object. If the lookup finds nothing, this returns null.
                if (_eb_instance == null || !_eb_instance.hasGameObject)
                {
                    _eb_instance = worldController.GetEntityOfType(GameObjectType.EXPEDITION_BUILDING, false);
                }
                return _eb_instance;
            }
        }
        private ActionController actionController;
        private ContextUIController contextUiController;
        private WorldController worldController;
        private CameraContainerController cameraContainerController;
        private GridRenderController gridRenderController;
        private ExpeditionBuildingFootprintController expeditionBuildingFootprintController;

        public ExpeditionBuildingUpgradeController(WorldController worldController, ActionController actionController, ContextUIController contextUiController, CameraContainerController cameraContainerController, GridRenderController gridRenderController, ExpeditionBuildingFootprintController expeditionBuildingFootprintController)
        {
            this.worldController = worldController;
            this.actionController = actionController;
            this.contextUiController = contextUiController;
            this.cameraContainerController = cameraContainerController;
            this.gridRenderController = gridRenderController;
            this.expeditionBuildingFootprintController = expeditionBuildingFootprintController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            // Player data is fetched once here, and its expeditionItems list is read later when
            // slots are filled and when upgrades are tracked.
            playerData = dataProvider.GetData<PlayerData>("playerData", null);
        }

        public bool TapDown(Vector2 touchPos, Entitas.Entity tapped)
        {
            return false;
        }
        /// <summary>
        /// A tap on the expedition building opens its panel. A tap on any other entity, or on
        /// nothing, puts the building back into its resting context UI. The method returns false in
        /// every case.
        /// </summary>
        public bool TapUp(Vector2 touchPos, Entitas.Entity tapped)
        {
            if (tapped != null && tapped.hasGameObject)
            {
                if (tapped.gameObject.type == GameObjectType.EXPEDITION_BUILDING)
                {
                    ShowBuildingContextUI();
                }
                else
                {
                    DisableBuildingContextUI();
                }
            }
            else
            {
                DisableBuildingContextUI();
            }
            return false;
        }

        private void ShowBuildingContextUI()
        {
            CameraController activeController = cameraContainerController.activeController;
            // The camera aims 2.5 units above the view's ContextAnchor when the view has an
            // ObjectViewController. Otherwise it aims at the entity position. It then zooms to 6.3
            // with a 0.5 duration argument.
            ObjectViewController objectView = expeditionBuilding.viewObject.GetComponent<ObjectViewController>();
            activeController.LookAtPosition = objectView != null 
                ? objectView.ContextAnchor.position + new Vector3(0, 2.5f, 0) 
                : expeditionBuilding.GetPosition();
            
            activeController.LerpZoom(6.3f, 0.5f);

            // The upgrade callback and the info callback are attached every time the panel is
            // assigned.
            var expeditionUIContext = contextUiController.AssignContextUI<ExpeditionBuildingContextUI>("expedition_building", expeditionBuilding.transform);
            expeditionUIContext.AddCallback(UpgradeExpeditionBuilding, true);
            expeditionUIContext.AddInfoButtonCallback(InfoCallback);

            // Fill the Expedition UI dataContext
            var dataVO = dataProvider.GetObject(expeditionBuilding.gameObject.id);

            UIDataContext.instance.SetValue("game.ui.expedition_building.name", dataVO.displayName);
            UIDataContext.instance.SetValue("game.ui.expedition_building.level", dataVO.level);

            // The next level is found as the current level + 1. A null result means the building
            // is at its top level, and the state becomes "max" with no unlock level or cost
            // written.
            var nextLevelObject = dataProvider.GetObjectOfTypeAndLevel(expeditionBuilding.gameObject.type, expeditionBuilding.gameObject.level + 1);
            var expeditionBuildingData = nextLevelObject != null ? dataProvider.GetExpeditionBuildingData(nextLevelObject.id) : null;

            string state = string.Empty;
            if (nextLevelObject != null)
            {
                // The unlock level is shown one higher than the stored kingdomLevelUnlock value.
                // For example, a stored 4 is displayed as 5 and becomes upgradable once
                // GetPlayerLevel returns 4 or more.
                UIDataContext.instance.SetValue("game.ui.expedition_building.unlockLevel", expeditionBuildingData.kingdomLevelUnlock + 1);
                if (expeditionBuildingData.kingdomLevelUnlock <= dataProvider.GetPlayerLevel())
                {
                    state = "upgradable";
                }
                else
                {
                    state = "locked";
                }
                UIDataContext.instance.SetValue("game.ui.expedition_building.cost", expeditionBuildingData.goldCost);
            }
            else 
            {
                state = "max";
            }
            UIDataContext.instance.SetValue("game.ui.expedition_building.state", state);

            string itemKeyPrefix = "game.ui.expedition_building.items.item";
            // Every expedition slot gets an image, description and state key under
            // "game.ui.expedition_building.items.item.<i>".
            int count = dataProvider.GetExpeditionBuildingUpgradeCount();
            for (int i = 0; i < count; i++)
            {
                //Fill images
                string imageKey = itemKeyPrefix + "." + i + ".image";
                string descriptionKey = itemKeyPrefix + "." + i + ".description";
                string stateKey = itemKeyPrefix + "." + i + ".state";

                string itemState;
                // Slots are filled in order from the player's equipped items. Only equipped slots
                // get an image and description.
                if (i < playerData.expeditionItems.Count)
                {
                    itemState = "equipped";

                    var objectVO = dataProvider.GetObject(playerData.expeditionItems[i]);
                    UIDataContext.instance.SetValue(imageKey, objectVO.imagePath);
                    UIDataContext.instance.SetValue(descriptionKey, objectVO.shortDescription);
                }
                else
                {
                    // A slot with no item is empty when its index is below the building level and
                    // locked otherwise. For example, at level 2 with one item and four slots: slot
                    // 0 is equipped, slot 1 is empty, and slots 2 and 3 are locked.
                    itemState = expeditionBuilding.gameObject.level > i ? "empty" : "locked";
                }

                UIDataContext.instance.SetValue(stateKey, itemState);
            }
            // After the slot keys are written, a comma-separated list built from the item key
            // prefix and the slot count is published under the items key.
            var csvImages = UIDataContext.BuildCommaSeparatedList(itemKeyPrefix, count);
            UIDataContext.instance.SetValue("game.ui.expedition_building.items", csvImages, true);
        }

        /// <summary>
        /// Despite its name, this does not close a panel directly. It reassigns the building's
        /// resting context UI, which replaces whatever UI was on the building's transform.
        /// </summary>
        private void DisableBuildingContextUI()
        {
            if(expeditionBuilding != null)
            {
                SetExpeditionBuildingState();
            }
        }

        private void InfoCallback()
        {
            draneDex.OpenPanelView("expedition_explanation", false);
        }

        private void UpgradeExpeditionBuilding()
        {
            // The cost comes from the next level's expedition data. At the top level there is no
            // next level, so the method returns without charging anything.
            var combatDataVO = dataProvider.GetObjectOfTypeAndLevel(expeditionBuilding.gameObject.type, expeditionBuilding.gameObject.level + 1);
            if (combatDataVO == null)
                return;
            var expeditionBuildingData = dataProvider.GetExpeditionBuildingData(combatDataVO.id);

            int spentGold = expeditionBuildingData.goldCost;
            // The upgrade goes ahead only when the gold cost is at or below the current soft
            // currency. Equal amounts are enough.
            if (spentGold <= dataProvider.GetSoftCurrency())
            {
                // The XP reward action runs first. Then the gold is spent and tracked, and then
                // the data's onUpgradeAction is run on the building.
                RewardExperience(expeditionBuildingData.xpReward);

                dataProvider.SpendGold(spentGold);
                EconomyTracker.TrackSpend("gold", "expedition_building", expeditionBuildingData.goldCost, combatDataVO.objectType.ToString(), combatDataVO.id, combatDataVO.level);
                actionController.HandleAction(expeditionBuildingData.onUpgradeAction, expeditionBuilding, null);

                // The grid cells under the building's footprint are re-rendered after the upgrade
                // action.
                gridRenderController.SetGridCellRenderWithEntityFootprint(expeditionBuilding, true);

                // The tracking call reports the number of cells on the building, the gold spent,
                // the building's level as read after the upgrade action, the equipped items, and
                // the XP reward.
                GameTracker.TrackExpeditionBuilding("upgrade", expeditionBuildingFootprintController.GetAllCellsOnExpeditionBuilding().Count, spentGold, expeditionBuilding.gameObject.level, playerData.expeditionItems, expeditionBuildingData.xpReward);
            }
            else
            {
                // When gold is short, the currency shop popup opens scrolled to the coin packs,
                // and a store-open funnel event is recorded.
                draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.CoinPack);
                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "expedition_building_upgrade", -1);
            }
        }
        /// <summary>
        /// Rewards of zero or less are skipped. Otherwise an EXPERIENCE action with id
        /// "exp_build_reward" and resultCount set to the reward is built here and run on the
        /// building, with destroyTrigger set to false.
        /// </summary>
        private void RewardExperience(int xpReward)
        {
            if(xpReward > 0)
            {
                ActionDataVO experienceAction = new ActionDataVO();
                experienceAction.id = "exp_build_reward";
                experienceAction.resultCount = xpReward;
                experienceAction.type = ActionType.EXPERIENCE;
                experienceAction.destroyTrigger = false;
                actionController.HandleAction(experienceAction, expeditionBuilding, null);
            }
        }

        /// <summary>
        /// Starting any drag resets the building's context UI, in the same way as a tap away from
        /// the building.
        /// </summary>
        public bool StartDrag(Vector2 touchPos, Entitas.Entity dragged)
        {
            DisableBuildingContextUI();
            return false;
        }

        public bool Drag(Vector2 touchPos, Entitas.Entity dragged)
        {
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entitas.Entity dragged)
        {
            return false;
        }

        /// <summary>
        /// The checks run in order: null first, then game object, then footprint healing. Nothing
        /// is assigned until every cell in the footprint is healed. The previous UI is left in
        /// place until then.
        /// </summary>
        private void SetExpeditionBuildingState()
        {
            if (expeditionBuilding != null && 
                expeditionBuilding.hasGameObject &&
                worldController.AreAllCellsInEntityFootprintHealed(expeditionBuilding))
            {
                // The upgrade marker needs a next level and a player level at or above its
                // kingdomLevelUnlock. This is the same rule that marks the panel state
                // "upgradable".
                var nextLevelVO = dataProvider.GetObjectOfTypeAndLevel(expeditionBuilding.gameObject.type, expeditionBuilding.gameObject.level + 1);
                var expeditionBuildingData = nextLevelVO != null ? dataProvider.GetExpeditionBuildingData(nextLevelVO.id) : null;
                
                // the building is on last level so no upgrade button
                // or player does not have minimum kingdom level required to upgrade
                if (expeditionBuildingData != null && dataProvider.GetPlayerLevel() >= expeditionBuildingData.kingdomLevelUnlock)
                {
                    contextUiController.AssignContextUI("expeditionBuildingUpgrade", expeditionBuilding.transform);
                }
                else
                {
                    contextUiController.AssignContextUI("expeditionBuildingIdle", expeditionBuilding.transform);
                }
            }
        }

        /// <summary>
        /// Both handlers ignore their entity argument and re-check the building on every heal or
        /// grid placement. The final call sets the state once at startup.
        /// </summary>
        public void Initialize()
        {
            HealController.OnHealEntity += (entity) =>
            {
                SetExpeditionBuildingState();
            };

            GridController.OnPositionGridEntity += (entity) =>
            {
                SetExpeditionBuildingState();
            };

            SetExpeditionBuildingState();
        }
    }
}

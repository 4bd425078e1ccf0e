/*
 * Runs the crafting popup: it wires the panel's buttons, category toggles and generated list items
 * to handlers, lets the player pick a recipe, spends gold, resources and required items to queue
 * it, and turns finished entries into grid entities. Shared state lives in the data provider's
 * saved crafting list and in UI data context paths keyed by each bound view's ContextPath, not in
 * the views themselves. OnAppear registers cancel and complete handlers on the helper controllers
 * and rebuilds both lists, and OnDisappear clears those handlers again, so they are live only
 * while the panel shows. Update must be called every frame: it counts down the first unfinished
 * entry and pushes timer text, progress and the ready count into the data context.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using System.Collections.Generic;
    using static Easing;
    using Framework.DataBinding.UnityComponents;
    using Framework.GUI;
    using Framework.Services;
    using Framework.Tutorial;
    using Tracker;
    using UnityEngine;
    using UnityEngine.UI;
    using Data;
    using MergeKingdom;
    using Controllers;
    using Controllers.Grid;

    public class CraftingPanelController : IDraneDexController
    {
        private DraneDex draneDex;
        private DataProvider dataProvider;

        private DraneDexPanelView mainCraftingPanelView;
        private ObjectFactory objectFactory;
        private PersistenceManager persistenceManager;
        private WorldController worldController;
        /// <summary>
        /// List item currently highlighted, or null before any item is chosen; other methods read
        /// its ContextPath plus ".id" to find the selected recipe.
        /// </summary>
        private CraftingItemListBinding selected;
        private List<CraftingSlotController> craftingSlotControllers;

        private DraneDexRectView detailsPanel;

        /// <summary>
        /// Rebuilt on every UpdateSlotTimers call with the entries whose time has reached zero; its
        /// count drives the ready text and notification badge.
        /// </summary>
        private List<PlayerCraftingObject> completed = new List<PlayerCraftingObject>();

        private CraftingSlotManageController craftingSlotManageController;

        private CraftingSlotCancelController craftingSlotCancelController;
        private CraftingBuyResourcesController craftingBuyResourcesController;
        private GameConfig gameConfig;

        private ActionController actionController;

        /// <summary>
        /// Recipe to highlight after the next recipe list rebuild, set by FocusOnGear; tab changes
        /// and manual picks clear it so SetDefaultSelected falls back to the first item.
        /// </summary>
        private CraftingData focusTarget;
        /// <summary>
        /// Passed to LoadAllCraftingItemsOfItemType on every rebuild, so once SetGearIdFilter sets
        /// it the filter stays in force until it is set again.
        /// </summary>
        private string gearIdFilter = string.Empty;

        /// <summary>
        /// Component on the panel root used as the mutable holder of the current category and type;
        /// the toggle handlers, FocusOnGear and OnAppear all read and write it.
        /// </summary>
        private CraftingToggleGroupCategoryData categoryData;

        private DraneDexButtonView craftingButton;

        /// <summary>
        /// Overwritten for each required item that is not found on the grid in
        /// DestroyRequiredItems.
        /// </summary>
        private Entitas.Entity itemSource;

        /// <summary>
        /// Each flag is changed only through its public setter: tabsActive makes both toggle
        /// handlers ignore changes, canCraft blocks OnCraftButton, canCancelCrafting blocks the
        /// cancel button, and canSpeedUpCraftingGems blocks opening the manage panel for a running
        /// slot.
        /// </summary>
        private bool tabsActive = true;
        private bool canCraft = true;
        private bool canCancelCrafting = true;
        private bool canSpeedUpCraftingGems = true;
        /// <summary>
        /// Ensures the recipe list creation handler is subscribed once, because SetupCraftingItems
        /// runs on every tab change, focus and appearance.
        /// </summary>
        private bool listItemsHandlerAdded;

        public CraftingPanelController(PersistenceManager persistenceManager, WorldController worldController, CraftingSlotManageController slotManageController, CraftingSlotCancelController craftingSlotCancelController, CraftingBuyResourcesController craftingBuyResourcesController, ActionController actionController)
        {
            // Services are resolved through the locator; the other helper controllers come in as
            // arguments and are only stored.
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            this.objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            this.craftingSlotManageController = slotManageController;
            this.mainCraftingPanelView = this.draneDex.GetPanelView("crafting_panel_popup");
            // Links the looked-up panel to this controller so the OnAppear, OnDisappear and
            // OnRefresh overrides below are tied to that panel.
            this.mainCraftingPanelView.AssignController(this);

            this.categoryData = this.mainCraftingPanelView.GetComponent<CraftingToggleGroupCategoryData>();

            this.detailsPanel = this.mainCraftingPanelView.GetView<DraneDexRectView>("selectedItemDetails");

            this.gameConfig = this.dataProvider.GetGameConfig();

            this.worldController = worldController;
            this.craftingSlotCancelController = craftingSlotCancelController;
            this.craftingBuyResourcesController = craftingBuyResourcesController;
            this.actionController = actionController;

            // The view named closeButton is kept in the craftingButton field and closes the panel
            // when clicked.
            this.craftingButton = this.mainCraftingPanelView.GetView<DraneDexButtonView>("closeButton");
            this.craftingButton.AddListener(this.ClosePanel);

            this.mainCraftingPanelView.GetView<DraneDexButtonView>("startCraftingButton").AddListener(OnCraftButton);

            // Slot controllers present under the panel at construction are captured once here;
            // GetFreeCraftingSlot searches this list.
            this.craftingSlotControllers =
                    new List<CraftingSlotController>(
                        this.mainCraftingPanelView.GetComponentsInChildren<CraftingSlotController>());

            this.SetupToggles();

            this.persistenceManager = persistenceManager;

            ListComponentBinding craftingSlots = this.mainCraftingPanelView.GetView("craftingItemSlotListContent")
                                                    .GetComponent<ListComponentBinding>();

            // Runs each time the slot list binding recreates its items; every slot gets its click
            // handlers bound to the slot instance captured in the closure.
            craftingSlots.OnListItemsCreatedEvent += delegate
            {
                var slots = craftingSlots.GetComponentsInChildren<CraftingSlotController>();
                for (var i = 0; i < slots.Length; i++)
                {
                    var slot = slots[i];
                    var craftButton = slot.slotButton;
                    var cancelButton = slot.cancelCraftingButton;

                    // Clearing first keeps one handler per button when the same slot objects
                    // receive this setup again.
                    craftButton.onClick.RemoveAllListeners();
                    craftButton.onClick.AddListener(
                        delegate
                        {
                            // The slot is resolved to its saved entry through the uniqueId stored
                            // at the slot's ContextPath, so the click always acts on current data.
                            PlayerCraftingObject playerCraftingObject = this.GetCraftingData(slot);

                            // A finished entry is collected: the highlight is dropped, the item is
                            // placed on the grid, and both lists and the button are rebuilt from
                            // fresh data.
                            if (playerCraftingObject.remainingTime <= 0d)
                            {
                                if (this.selected != null)
                                {
                                    this.SetlUnSelectedState(this.selected);
                                }

                                this.CompleteCrafting(this.GetCraftingData(slot), slot);

                                this.LoadCraftingData();
                                this.SetupCraftingItems(this.categoryData.category, this.categoryData.type);
                                this.UpdateCraftingButtonState();

                                // Lets an active tutorial advance after a collection.
                                TutorialSystem.Notify("move_next");
                            }
                            else if (this.canSpeedUpCraftingGems)
                            {
                                // A still-running entry opens the manage panel with this slot as
                                // its target; its complete handler (OnCompleteCraftingHandler)
                                // later zeroes the timer.
                                this.craftingSlotManageController.TargetCraftingSlot = slot;
                                this.draneDex.OpenPanelView("manage_crafting_slot", false);
                            }
                        });

                    cancelButton.onClick.AddListener(
                        delegate
                        {
                            if (this.canCancelCrafting)
                            {
                                PlayerCraftingObject playerCraftingObject = this.GetCraftingData(slot);

                                // Only running entries can be cancelled; finished ones are
                                // collected through the slot button above.
                                if (playerCraftingObject.remainingTime > 0d)
                                {
                                    this.craftingSlotCancelController.targetCraftingSlot = slot;
                                    this.draneDex.OpenPanelView("cancel_crafting_slot", false);
                                }
                            }
                        });
                }
            };
        }

        #region Slot Complete Handlers

        /// <summary>
        /// Registered on the manage controller in OnAppear; setting the remaining time to zero
        /// makes the next UpdateSlotTimers call mark the slot ready, and the change is saved at
        /// once.
        /// </summary>
        private void OnCompleteCraftingHandler(CraftingSlotController slotController)
        {
            PlayerCraftingObject playerCraftingObject = this.GetCraftingData(slotController);
            playerCraftingObject.remainingTime = 0;

            this.persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Refunds a running entry: gold and each listed resource are scaled by the same config
        /// ratio, and every required item is respawned once through a SPAWN action before the entry
        /// is removed.
        /// </summary>
        private void OnCancelSelectedCraftingItem(CraftingSlotController slotController)
        {
            PlayerCraftingObject playerCraftingObject = this.GetCraftingData(slotController);
            var data = this.dataProvider.GetCraftingData(playerCraftingObject.id);

            // For example a gold cost of 100 with a ratio of 0.5 returns 50 gold.
            this.dataProvider.AddSoftCurrency(data.goldCost * gameConfig.craftingCancelGoldReturnRatio);

            for (var i = 0; i < data.craftingItem.Count; i++)
            {
                var craftingItemId = data.craftingItem[i];
                // Empty ids in the required item list are skipped rather than spawned.
                if (!string.IsNullOrEmpty(craftingItemId))
                {
                    var actionData = new ActionData();
                    actionData.resultCount = 1;
                    actionData.resultId = craftingItemId;
                    actionData.type = ActionType.SPAWN;

                    this.actionController.HandleAction(actionData, null, null);
                }
            }

            for (var i = 0; i < data.requiredResource.Count; i++)
            {
                // Costs are used only when the cost list is at least as long as the resource list;
                // with two resources and one cost, every cost reads 0 and nothing is refunded.
                var cost = data.resourceCost.Count >= data.requiredResource.Count ? data.resourceCost[i] : 0;

                if (cost > 0)
                {
                    // The refund is rounded down, so a cost of 5 at a ratio of 0.5 returns 2.
                    this.dataProvider.AddResourceOfType(data.requiredResource[i],
                                Mathf.FloorToInt(data.resourceCost[i] * gameConfig.craftingCancelGoldReturnRatio));
                }
            }

            // Reloads the resource list for the recipe currently highlighted, so its affordability
            // display reflects the refund; this reads selected, which must be non-null here.
            string id = UIDataContext.instance.GetValue<string>(this.selected.ContextPath + ".id");

            var craftingData = this.dataProvider.GetCraftingData(id);
            UIDataContext.LoadCraftingResourceList(craftingData);

            // The entry is removed only after the refund, then the slot list is reloaded without
            // it.
            this.dataProvider.RemoveCraftingItem(playerCraftingObject.uniqueId);
            this.LoadCraftingData();
            this.UpdateCraftingButtonState();
        }

        /// <summary>
        /// Returns null when no saved entry has the uniqueId bound to the slot.
        /// </summary>
        private PlayerCraftingObject GetCraftingData(CraftingSlotController csc)
        {
            var playerData = this.dataProvider.GetAllSavedCraftingData();

            var uniqueId = UIDataContext.instance.GetValue<long>(csc.ContextPath + ".uniqueId");

            return playerData.Find(o => o.uniqueId == uniqueId);
        }

        #endregion

        /// <summary>
        /// Hooks both tab groups: an upper tab sets category and type and then syncs the sub tabs,
        /// while a sub tab changes only the type within the current category.
        /// </summary>
        private void SetupToggles()
        {
            var upperToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("upperCategoryFilter")
                                        .GetComponentInChildren<BetterToggleGroup>(true);

            upperToggleGroup.OnChange += delegate(Toggle active)
            {
                // While tabs are locked by SetTabsInteractable, changes are ignored and the shown
                // list stays as it is.
                if (!this.tabsActive) return;

                // Proceeds only when a live toggle was passed as the newly active one.
                if (active)
                {
                    CraftingToggleGroupCategoryData newData = active.GetComponent<CraftingToggleGroupCategoryData>();

                    this.categoryData.category = newData.category;
                    this.categoryData.type = newData.type;

                    if (this.selected != null) this.SetlUnSelectedState(this.selected);

                    // Clearing the focus target makes the rebuilt list select its first item.
                    this.focusTarget = null;

                    this.SetupCraftingItems(this.categoryData.category, this.categoryData.type);

                    var subTabGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("subCategoryFilter")
                                          .GetComponentInChildren<BetterToggleGroup>();

                    // Keeps the sub tab row matching the new category and type chosen above.
                    subTabGroup.SetActiveToggle(this.categoryData.category, this.categoryData.type);
                }
            };

            var subToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("subCategoryFilter")
                                     .GetComponentInChildren<BetterToggleGroup>(true);

            subToggleGroup.OnChange += delegate(Toggle active)
            {
                if (!this.tabsActive) return;

                if (active)
                {
                    CraftingToggleGroupCategoryData newData = active.GetComponent<CraftingToggleGroupCategoryData>();
                    // Only the type is taken from the sub tab; the category set by the upper tab
                    // is kept.
                    this.categoryData.type = newData.type;

                    if (this.selected != null) this.SetlUnSelectedState(this.selected);

                    this.focusTarget = null;

                    this.SetupCraftingItems(this.categoryData.category, this.categoryData.type);
                }
            };
        }

        /// <summary>
        /// Moves both tab rows to the given category and type; used after OnAppear and FocusOnGear
        /// change categoryData directly.
        /// </summary>
        private void SetSelectedToggle(CraftingCategory category, CraftingType type)
        {
            var upperToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("upperCategoryFilter")
                                        .GetComponentInChildren<BetterToggleGroup>();
            upperToggleGroup.SetActiveToggle(category, type);

            var subToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("subCategoryFilter")
                                     .GetComponentInChildren<BetterToggleGroup>();

            subToggleGroup.SetActiveToggle(category, type);
        }

        private void LoadCraftingData()
        {
            // Reloads every saved crafting entry into the data context so the slot list shows
            // current entries.
            UIDataContext.LoadAllCraftingSlotItems();

            ListComponentBinding listComRootView = this.mainCraftingPanelView.GetView("craftingItemSlotListContent")
                                                       .GetComponent<ListComponentBinding>();

            var controllers = listComRootView.GetComponentsInChildren<CraftingSlotController>();

            foreach (var controller in controllers)
            {
                if (string.IsNullOrEmpty(controller.ContextPath)) continue;
            }
        }

        private void ClosePanel()
        {
            this.draneDex.ClosePanelView("crafting_panel_popup");
        }

        /// <summary>
        /// Shared start path for a direct craft and for the buy-resources callback: gold is spent
        /// and tracked, required items destroyed, resources spent, and only then is the entry
        /// saved.
        /// </summary>
        private void OnHandleStartCrafting(CraftingData craftingData)
        {
            // The output object is the recipe's outputObjectId when set, otherwise the object with
            // the recipe's own id.
            ObjectDataVO outputObject = !string.IsNullOrEmpty(craftingData.outputObjectId) ? this.dataProvider.GetObject(craftingData.outputObjectId) : this.dataProvider.GetObject(craftingData.id);
            this.dataProvider.SpendGold(craftingData.goldCost);
            EconomyTracker.TrackSpend("gold", "crafting", craftingData.goldCost, outputObject.objectType.ToString(),
                outputObject.id, outputObject.level);

            this.DestroyRequiredItems(craftingData);
            this.SpendAllRequiredResources(craftingData);
            this.StartCrafting(craftingData);

            this.UpdateCraftingButtonState();
            // Reloads the recipe's resource list so the counts shown after spending are current.
            UIDataContext.LoadCraftingResourceList(craftingData);
        }

        private void OnCraftButton()
        {
            // Nothing happens without a selection, when four or more items are already being
            // crafted, or while crafting is disabled.
            if (this.selected == null || !this.HasFreeCraftingSlot() || !this.canCraft) return;

            string selectedId = UIDataContext.instance.GetValue<string>(this.selected.ContextPath + ".id");
            var craftingData = this.dataProvider.GetCraftingData(selectedId);

            // When anything is missing, the recipe and OnHandleStartCrafting are handed to the
            // buy-resources controller and its panel opens instead of crafting.
            if (!this.HasAllResources(craftingData))
            {
                this.craftingBuyResourcesController.craftingData = craftingData;
                this.craftingBuyResourcesController.SetOnBuyCraftingHandler(OnHandleStartCrafting);
                this.draneDex.OpenPanelView("crafting_buy_resources", false);

                return;
            }

            OnHandleStartCrafting(craftingData);
        }

        /// <summary>
        /// For each required item id, an entity on the grid is destroyed first; only when none is
        /// found does a hero holding that item lose the gear slot of the recipe's type.
        /// </summary>
        private void DestroyRequiredItems(CraftingData craftingData)
        {
            foreach (var itemId in craftingData.craftingItem)
            {
                var gameObject = this.worldController.GetEntityInScene(itemId);
                if (gameObject != null)
                {
                    this.objectFactory.DestroyGameEntity(gameObject);
                }
                else
                {
                    this.itemSource = UIDataContext.GetHeroWithItemId(itemId);
                    if (this.itemSource != null)
                    {
                        this.itemSource.gearHolder.RemoveGear(craftingData.type);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first captured slot not crafting, or null when all are busy.
        /// </summary>
        private CraftingSlotController GetFreeCraftingSlot()
        {
            return this.craftingSlotControllers.Find(o => !o.IsCrafting());
        }

        /// <summary>
        /// Only ever enables the craft button when something is selected; disabling happens in
        /// SetSelected when no list item exists.
        /// </summary>
        private void UpdateCraftingButtonState()
        {
            if (this.selected == null) return;

            UIDataContext.SetCraftingButtonEnabled(true);
        }

        /// <summary>
        /// Checks items, gold and resource amounts; the free slot is checked separately by
        /// OnCraftButton, so a shortage here leads to the buy panel.
        /// </summary>
        private bool HasAllResources(CraftingData craftingData)
        {
            return this.dataProvider.HasAllRequiredItems(craftingData) && this.HasRequiredGold(craftingData.id) && this.HasAllRequiredResourceList(craftingData);
        }

        /// <summary>
        /// Same as HasAllResources with the free slot check added last.
        /// </summary>
        private bool HasAllRequirements(CraftingData craftingData)
        {
            return this.dataProvider.HasAllRequiredItems(craftingData) && this.HasRequiredGold(craftingData.id) && this.HasAllRequiredResourceList(craftingData) && this.HasFreeCraftingSlot();
        }

        /// <summary>
        /// Fails at the first resource below its cost, e.g. holding 3 of a resource that costs 5;
        /// an empty resource list passes.
        /// </summary>
        private bool HasAllRequiredResourceList(CraftingData craftingData)
        {
            for (var i = 0; i < craftingData.requiredResource.Count; i++)
            {
                var resourceType = craftingData.requiredResource[i];
                var cost = craftingData.resourceCost.Count >= craftingData.requiredResource.Count ? craftingData.resourceCost[i] : 0;

                if (this.dataProvider.GetResourceOfTypeAmount(resourceType) < cost)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spends each listed resource; under the same length guard as the checks, mismatched lists
        /// spend 0 of each.
        /// </summary>
        private void SpendAllRequiredResources(CraftingData craftingData)
        {
            for (var i = 0; i < craftingData.requiredResource.Count; i++)
            {
                var resourceType = craftingData.requiredResource[i];
                var cost = craftingData.resourceCost.Count >= craftingData.requiredResource.Count ? craftingData.resourceCost[i] : 0;

                this.dataProvider.SpendCraftingResourceAmount(resourceType, cost);
            }
        }

        /// <summary>
        /// Allows a new entry only while fewer than four saved entries are being crafted.
        /// </summary>
        private bool HasFreeCraftingSlot()
        {
            return this.dataProvider.GetNumItemsBeingCrafted() < 4;
        }

        private ObjectDataVO GetCorrectObjectData(CraftingData craftingData)
        {
            return !string.IsNullOrEmpty(craftingData.outputObjectId) ? this.dataProvider.GetObject(craftingData.outputObjectId) : this.dataProvider.GetObject(craftingData.id);
        }

        private string GetCorrectObjectIdToCraft(CraftingData craftingData)
        {
            // The output id replaces the recipe id only for tutorial items while a tutorial is
            // running.
            var overrideId = craftingData.isTutorialItem && TutorialSystem.IsTutorialActive();
            return overrideId ? craftingData.outputObjectId : craftingData.id;
        }

        /// <summary>
        /// Saves a new entry under a fresh id from the persistence manager; that uniqueId is what
        /// slot views later use to find the entry.
        /// </summary>
        private void StartCrafting(CraftingData craftingData)
        {
            ObjectDataVO outputObject = GetCorrectObjectData(craftingData);
            this.dataProvider.SaveCraftingItem(craftingData.id, craftingData.craftTime, this.persistenceManager.GetNextObjId());
            GameTracker.TrackCrafting(craftingData.id, craftingData.type.ToString(), outputObject.level);
            this.LoadCraftingData();
        }

        /// <summary>
        /// Reloads the recipe by id; equal amounts pass, e.g. 100 gold against a cost of 100.
        /// </summary>
        private bool HasRequiredGold(string id)
        {
            var craftingData = this.dataProvider.GetCraftingData(id);
            var currGold = this.dataProvider.GetSoftCurrency();

            return currGold >= craftingData.goldCost;
        }

        /// <summary>
        /// Clears the recipe list path, then loads recipes of the category and type through the
        /// gear filter and updates the sub bar.
        /// </summary>
        private void SetupCraftingItems(CraftingCategory category, CraftingType type)
        {
            UIDataContext.instance.SetValue("ui.game.crafting_list", string.Empty);
            UIDataContext.LoadAllCraftingItemsOfItemType(category, type, this.gearIdFilter);
 
            UIDataContext.SetCraftingSubbar(category);

            var listItemComponent = this.mainCraftingPanelView.GetView("craftingItemListContent").GetComponent<ListComponentBinding>();
            // The list data is reloaded on every call, but the creation handler below is attached
            // only on the first.
            if (this.listItemsHandlerAdded) return;
            this.listItemsHandlerAdded = true;
            listItemComponent.OnListItemsCreatedEvent += delegate
            {
                // Runs after the binding creates items, so selection always sees the newly built
                // list.
                this.SetDefaultSelected();

                var craftingItems = listItemComponent.GetComponentsInChildren<CraftingItemListBinding>();
                for (var i = 0; i < craftingItems.Length; i++)
                {
                    var listItem = craftingItems[i];
                    var selectButton = listItem.buyButton;
                    // Removing old listeners keeps one selection handler per button each time the
                    // list is rebuilt.
                    selectButton.onClick.RemoveAllListeners();

                    selectButton.onClick.AddListener(() =>
                    {
                        // A manual pick drops any pending focus target so later rebuilds default
                        // to the first item.
                        this.focusTarget = null;
                        this.SetSelected(listItem);
                    });
                }

                // A normalized position of (0, 1) scrolls the list back to its top after each
                // rebuild.
                listItemComponent.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            };
        }

        /// <summary>
        /// Matches items by the id stored at each item's ContextPath; returns null when the list is
        /// inactive or no item matches, which leads SetSelected to hide the details.
        /// </summary>
        private CraftingItemListBinding FindListItemWithId(CraftingData data)
        {
            ListComponentBinding listComRootView = this.mainCraftingPanelView.GetView("craftingItemListContent").GetComponent<ListComponentBinding>();
            if (listComRootView.isActiveAndEnabled)
            {
                var controllers = listComRootView.GetComponentsInChildren<CraftingItemListBinding>();
                foreach (var listItem in controllers)
                {
                    string idPath = listItem.ContextPath + ".id";
                    string id = UIDataContext.instance.GetValue<string>(idPath);

                    if (id == data.id)
                    {
                        return listItem;
                    }
                }
            }

            return null;
        }

        private void SetDefaultSelected()
        {
            // A pending focus target wins over the first item; if the target is not in the list,
            // nothing is selected.
            var listItem = this.focusTarget != null ? this.FindListItemWithId(this.focusTarget) : this.GetFirstListItem();
            this.SetSelected(listItem);
        }

        /// <summary>
        /// Returns the first list item, or null for an empty list.
        /// </summary>
        private CraftingItemListBinding GetFirstListItem()
        {
            ListComponentBinding listComRootView = this.mainCraftingPanelView.GetView("craftingItemListContent").GetComponent<ListComponentBinding>();
            var controllers = listComRootView.GetComponentsInChildren<CraftingItemListBinding>();

            if (controllers.Length > 0)
            {
                return controllers[0];
            }

            return null;
        }

        /// <summary>
        /// A null item hides the details and disables crafting; otherwise the old item is unmarked,
        /// the new one recorded, and the details and its state refreshed.
        /// </summary>
        private void SetSelected(CraftingItemListBinding listItem)
        {
            if (listItem == null)
            {
                this.detailsPanel.gameObject.SetActive(false);
                UIDataContext.SetCraftingButtonEnabled(false);
                return;
            }

            if (this.selected != null && listItem != this.selected)
            {
                this.SetlUnSelectedState(this.selected);
            }

            this.detailsPanel.gameObject.SetActive(true);
            this.selected = listItem;
            this.UpdateCraftingButtonState();
            this.RefreshItemRequirements();

            this.SetSelectedState(this.selected);
        }

        private void SetSelectedState(CraftingItemListBinding selected)
        {
            string clipPath = selected.ContextPath;

            // The list item's bindings read this path to show its highlight; SetlUnSelectedState
            // writes "unselected" to the same path.
            UIDataContext.instance.SetValue(clipPath + ".itemSelectedState", "selected");
        }

        private void SetlUnSelectedState(CraftingItemListBinding selected)
        {
            string clipPath = selected.ContextPath;

            UIDataContext.instance.SetValue(clipPath + ".itemSelectedState", "unselected");
        }

        /// <summary>
        /// Uses the recipe's output object when one is found, otherwise the object with the recipe
        /// id.
        /// </summary>
        private ObjectDataVO GetCraftingObjectData(string itemId)
        {
            var craftingData = this.dataProvider.GetCraftingData(itemId);
            var objectData = this.dataProvider.GetObject(craftingData.outputObjectId);

            return objectData == null ? this.dataProvider.GetObject(itemId) : objectData;
        }

        /// <summary>
        /// Fills the details panel for the selected recipe; an undiscovered item keeps its image
        /// but shows "Unknown" and an empty resource list.
        /// </summary>
        private void RefreshItemRequirements()
        {
            if (this.selected == null) return;

            string idPath = this.selected.ContextPath + ".id";
            var id = UIDataContext.instance.GetValue<string>(idPath);
            var craftingData = this.dataProvider.GetCraftingData(id);
            var objectData = this.GetCraftingObjectData(id);

            // Discovery is checked against the output object's id, not the recipe id.
            var hasDiscoveredCraftingItem = this.dataProvider.HasCraftingItemDiscoveryPreReqs(objectData.id);
            var displayName = hasDiscoveredCraftingItem ? objectData.displayName : "Unknown";

            UIDataContext.SetCraftingDetailsImage(objectData.imagePath);
            UIDataContext.SetCraftingDetailsName(displayName);

            if (hasDiscoveredCraftingItem)
            {
                UIDataContext.LoadCraftingResourceList(craftingData);

                UIDataContext.instance.SetValue("ui.game.crafting_details_state", "discovered");
            }
            else
            {
                UIDataContext.instance.SetValue("ui.game.crafting_res_list", string.Empty);

                UIDataContext.instance.SetValue("ui.game.crafting_details_state", "notdiscovered");
            }

            // The early return above means this always passes true.
            UIDataContext.SetCraftingDetailsEnabled(this.selected != null);
            UIDataContext.SetCraftingButtonGoldCost(craftingData.goldCost);
            // Craft time is shown through the shared time formatter.
            UIDataContext.SetCraftingTimeCost(MergeKingdomUtils.GetFormattedTime((float)craftingData.craftTime));
        }

        private List<string> GetCraftingItemRequirements(string id)
        {
            // Returns the recipe's list of required item ids.
            var craftingData = this.dataProvider.GetCraftingData(id);
            return craftingData.craftingItem;
        }

        #region IDraneDexController

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            // Handlers are attached here and detached in ClearCraftingData, so cancel and complete
            // only act while the panel is open.
            this.craftingSlotCancelController.SetOnCancelHandler(this.OnCancelSelectedCraftingItem);
            this.craftingSlotManageController.SetOnCompleteHandler(this.OnCompleteCraftingHandler);

            // Both list paths are emptied before reloading so the bindings start from empty lists.
            UIDataContext.instance.SetValue("ui.game.crafting_slots_list", string.Empty);
            UIDataContext.instance.SetValue("ui.game.crafting_list", string.Empty);

            // Any previous highlight is removed before the list rebuild chooses a new selection.
            if (this.selected != null)
            {
                this.SetlUnSelectedState(this.selected);
            }

            this.LoadCraftingData();
            this.SetupCraftingItems(this.categoryData.category, this.categoryData.type);
            this.UpdateCraftingButtonState();

            // Tabs are synced last so their row matches the category and type already loaded.
            this.SetSelectedToggle(this.categoryData.category, this.categoryData.type);
        }

        public override void OnDisappear()
        {
            this.ClearCraftingData();
        }

        /// <summary>
        /// Mirrors OnAppear: detaches the helper handlers, empties both lists and unmarks the
        /// selection, while the selected reference itself is kept.
        /// </summary>
        private void ClearCraftingData()
        {
            this.craftingSlotCancelController.ClearOnCancelHandler();
            this.craftingSlotManageController.ClearOnCompleteHandler();

            UIDataContext.instance.SetValue("ui.game.crafting_slots_list", string.Empty);
            UIDataContext.instance.SetValue("ui.game.crafting_list", string.Empty);

            if (this.selected != null)
            {
                this.SetlUnSelectedState(this.selected);
            }
        }
        #endregion

        /// <summary>
        /// Places the output on a random empty cell and removes the entry; with no free cell a red
        /// floating text appears at the slot and the entry stays so it can be collected later.
        /// </summary>
        private void CompleteCrafting(PlayerCraftingObject pco, CraftingSlotController slotController)
        {
            Cell freeCell = this.worldController.GetRandomEmptyCell();
            if (freeCell != null)
            {
                var craftingData = this.dataProvider.GetCraftingData(pco.id);

                // The output object is chosen the same way as at start: outputObjectId when set,
                // otherwise the recipe's id.
                ObjectDataVO objData = string.IsNullOrEmpty(craftingData.outputObjectId) ? this.dataProvider.GetObject(pco.id) : this.dataProvider.GetObject(craftingData.outputObjectId);

                var entity = this.objectFactory.CreateGridEntity(objData);
                // The new entity moves to the free cell with a quadratic ease in and out.
                this.worldController.SetEntityPosition(entity, freeCell.row, freeCell.column, null,
                    false, Functions.QuadraticEaseInOut);

                this.dataProvider.RemoveCraftingItem(pco.uniqueId);

                this.RefreshItemRequirements();
                this.UpdateCraftingButtonState();
            }
            else
            {
                RectTransform rt = slotController.GetComponent<RectTransform>();
                // The slot's rect center is converted to world space to place the floating text
                // over it.
                Vector3 postion = rt.TransformPoint(rt.rect.center);

                this.objectFactory.ShowFloatingTextInWorld("No Free Space!", postion, 1f, Color.red, 100f, 45, LeanTweenType.easeInOutQuad, "floatingTextAboveUI", true);
            }
        }

        public void Update()
        {
            // Timers are updated first so the HUD timer and the manage controller read this
            // frame's values.
            this.UpdateSlotTimers();
            this.UpdateCraftingButtonTimer();
            this.craftingSlotManageController.Update();
        }

        /// <summary>
        /// The HUD shows only the first saved entry; it is hidden when there is none or when that
        /// first entry has finished, even if a later entry is still running.
        /// </summary>
        private void UpdateCraftingButtonTimer()
        {
            var playerCraftingData = this.dataProvider.GetAllSavedCraftingData();
            if(playerCraftingData.Count > 0 && playerCraftingData[0].remainingTime > 0)
            {
                var playerCraftingObject = playerCraftingData[0];
                var isValidTimer = playerCraftingObject.remainingTime > 0;

                string time = isValidTimer ? MergeKingdomUtils.GetFormattedTime((float)playerCraftingObject.remainingTime) : "Complete";

                UIDataContext.instance.SetValue("ui.game.crafting.remainTimeHUDActive", true);
                UIDataContext.instance.SetValue("ui.game.crafting.remainingTimeHUD", time);
            }
            else
            {
                UIDataContext.instance.SetValue("ui.game.crafting.remainTimeHUDActive", false);
            }
        }

        /// <summary>
        /// Returns the first entry in saved order with time left, or null when all are finished.
        /// </summary>
        private PlayerCraftingObject GetNextUnfinishedPlayerCraftingSlot()
        {
            var data = this.dataProvider.GetAllSavedCraftingData();

            foreach (var pco in data)
            {
                if (pco.remainingTime > 0) return pco;
            }

            return null;
        }

        /// <summary>
        /// An empty id is ignored; otherwise category, type and target are set, the list rebuilt so
        /// SetDefaultSelected picks the target, and both tab rows synced.
        /// </summary>
        public void FocusOnGear(string gearId)
        {
            if (string.IsNullOrEmpty(gearId)) return;

            var targetData = this.dataProvider.GetCraftingData(gearId);

            this.categoryData.category = targetData.category;
            this.categoryData.type = targetData.type;
            this.focusTarget = targetData;

            this.SetupCraftingItems(this.categoryData.category, this.categoryData.type);
            this.SetSelectedToggle(this.categoryData.category, this.categoryData.type);
        }

        /// <summary>
        /// Sets both the flag checked by the toggle handlers and the interactable state of both tab
        /// rows.
        /// </summary>
        public void SetTabsInteractable(bool isInteractable)
        {
            this.tabsActive = isInteractable;

            var upperToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("upperCategoryFilter")
                                       .GetComponentInChildren<BetterToggleGroup>();

            var subToggleGroup = this.mainCraftingPanelView.GetView<DraneDexRectView>("subCategoryFilter")
                                     .GetComponentInChildren<BetterToggleGroup>();

            upperToggleGroup.SetTabsInteractable(isInteractable);
            subToggleGroup.SetTabsInteractable(isInteractable);
        }

        /// <summary>
        /// The filter is stored before focusing, so an empty id clears the filter but leaves the
        /// tabs unchanged.
        /// </summary>
        public void SetGearIdFilter(string gearId)
        {
            this.gearIdFilter = gearId;
            this.FocusOnGear(gearId);
        }

        public void SetCraftingEnabled(bool enabled)
        {
            this.canCraft = enabled;
        }

        public void SetCanCancelCraftingEnabled(bool enabled)
        {
            this.canCancelCrafting = enabled;
        }

        public void SetCanSpeedUpCraftingGems(bool enabled)
        {
            this.canSpeedUpCraftingGems = enabled;
        }

        /// <summary>
        /// Called every frame through Update: only the first unfinished entry loses this frame's
        /// time, so entries finish one after another, e.g. two 60-second entries finish after about
        /// 60 and 120 seconds.
        /// </summary>
        public void UpdateSlotTimers(){
            this.completed.Clear();

            var data = this.dataProvider.GetAllSavedCraftingData();
            var nextPlayerCraftingObject = this.GetNextUnfinishedPlayerCraftingSlot();

            if (nextPlayerCraftingObject != null) nextPlayerCraftingObject.remainingTime -= Time.deltaTime;

            for (int i = data.Count - 1; i >= 0; i--)
            {
                var pco = data[i];

                if (pco.remainingTime <= 0d)
                {
                    // Sent on every call for every finished entry, not only on the frame it
                    // finishes.
                    TutorialSystem.Notify("crafting_complete");

                    this.completed.Add(pco);
                    // Clamps a negative overshoot, such as -0.02 after the last frame, back to
                    // zero.
                    pco.remainingTime = 0d;
                }

                pco.remainTimeFriendly = pco.remainingTime > 0d ? MergeKingdomUtils.GetFormattedTime((float)pco.remainingTime) : "Complete";
                pco.imagePath = this.dataProvider.GetObject(pco.id).imagePath;
                // Progress runs from 0 to 1: 30 seconds left of 120 gives 1 - 0.25 = 0.75.
                pco.lerpTime = 1d - (pco.remainingTime / pco.totalTime);
            }

            ListComponentBinding listComRootView = this.mainCraftingPanelView.GetView("craftingItemSlotListContent").GetComponent<ListComponentBinding>();

            // Per-slot values are pushed only while the slot list is active and enabled.
            if (listComRootView.isActiveAndEnabled)
            {
                var controllers = listComRootView.GetComponentsInChildren<CraftingSlotController>();

                foreach (var controller in controllers)
                {
                    if (string.IsNullOrEmpty(controller.ContextPath)) continue;

                    string remainPath = controller.ContextPath + ".remainTimeFriendly";
                    string lerpTimePath = controller.ContextPath + ".lerpTime";
                    string itemState = controller.ContextPath + ".itemState";

                    var uniqueId = UIDataContext.instance.GetValue<long>(controller.ContextPath + ".uniqueId");

                    // Each slot view is matched to its entry through the uniqueId at its
                    // ContextPath.
                    var pco = data.Find(o => o.uniqueId == uniqueId);
                    UIDataContext.instance.SetValue(remainPath, pco.remainTimeFriendly);
                    UIDataContext.instance.SetValue(lerpTimePath, pco.lerpTime);
                    // The slot state switches to "ready" once the remaining time reaches zero.
                    UIDataContext.instance.SetValue(itemState, pco.remainingTime <= 0 ? "ready" : "crafting");
                }
            }

            // The ready count and badge use the entries collected above, so they update even while
            // the slot list is hidden.
            UIDataContext.SetCraftingNumReadyText(this.completed.Count.ToString());
            UIDataContext.SetCraftingNotificationEnabled(this.completed.Count > 0);
        }
    }
}

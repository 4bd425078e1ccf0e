/*
 * Runs the hero quest popup. Each time the quest list is rebuilt, it wires every quest item's hero
 * slot buttons and collect button. Each time the hero card list is rebuilt, it wires every card to
 * place its hero into the selected slot. The selected quest item and the selected slot index are
 * shared state that every select, assign and remove step reads, and most changes reload the hero
 * cards for the affinity of the selected slot. OnAppear refreshes lock states and attaches the
 * list handlers before it loads quest data into the context, and Update counts down running
 * quests.
 */
using Entitas;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI;
using BrataRen.MergeKingdom.UI.Controller;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public class HeroQuestPanelController : IDraneDexController
    {
        private ObjectFactory objectFactory;
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private PersistenceManager persistenceManager;

        private DraneDexRectView heroSlotRoot;
        private DraneDexPanelView mainHeroQuestPanelView;
        private DraneDexButtonView closeButton;
        private WorldController worldController;
        private ActionController actionController;

        private DraneDexRectView heroCardRect;
        private HeroQuestListItemBinding selectedQuestObject;
        /// <summary>
        /// Index of the selected slot inside selectedQuestObject; -1 means none is chosen yet, and
        /// while it stays -1 the assign and remove helpers do nothing.
        /// </summary>
        private int selectedSlot = -1;

        /// <summary>
        /// Used only when a pedestal card is clicked, to open the shop on the chest category.
        /// </summary>
        private ShopPanelController shopPanelController;

        public HeroQuestPanelController(WorldController worldController, ActionController actionController, ShopPanelController shopPanelController)
        {
            this.worldController = worldController;
            this.actionController = actionController;
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.shopPanelController = shopPanelController;

            this.mainHeroQuestPanelView = this.draneDex.GetPanelView("hero_quest_panel_popup");
            this.mainHeroQuestPanelView.AssignController(this);

            // Container whose child list binding produces the hero cards wired in
            // SetupHeroCardButtons.
            this.heroCardRect = mainHeroQuestPanelView.GetView<DraneDexRectView>("heroListRect");

            this.closeButton = mainHeroQuestPanelView.GetView<DraneDexButtonView>("closeButton");
            closeButton.AddListener(this.ClosePanel);
        }

        /// <summary>
        /// Sets IsSelected on every slot container of the quest item except the one given, compared
        /// by reference; passing null affects all slots. Each write also refreshes that slot's
        /// selection frame.
        /// </summary>
        private void SetAllHeroSlotSelected(HeroQuestListItemBinding questItem, bool selected, HeroSlotContainer except)
        {
            foreach (HeroSlotContainer c in questItem.heroSlotContainers)
            {
                if (c == except) continue;
                c.IsSelected = selected;
            }
        }

        // The HeroQuestListItem is generated from a ListBinding.
        // This function will run every time that ListBinding generates a list.
        private void SetupHeroSlotButtons()
        {
            // The delegate below runs on every rebuild of this list, so all wiring and the initial
            // selection are redone for the newly created items.
            var heroQuestList = this.mainHeroQuestPanelView.GetComponentInChildren<HeroQuestListComponentBinding>();
            heroQuestList.OnListItemsCreatedEvent += delegate ()
            {
                HeroQuestListItemBinding[] questUIItems = heroQuestList.GetComponentsInChildren<HeroQuestListItemBinding>();

                foreach (var questUIItem in questUIItems)
                {
                    // Init gets the world controller before the item's deploy button state and
                    // slot power values are computed.
                    questUIItem.Init(this.worldController);
                    questUIItem.UpdateDeployButtonState();
                    questUIItem.RecalcAllHeroPowerInSlots();

                    foreach (var heroSlotButton in questUIItem.heroSlotContainers)
                    {
                        // Clearing first keeps repeated rebuilds from stacking several handlers on
                        // the same button.
                        heroSlotButton.button.onClick.RemoveAllListeners();
                        // selectedSlot must be set before the quest switch and the removal,
                        // because RemoveHeroFromSelectedQuestSlot empties the slot at
                        // selectedSlot. Clicking an occupied slot therefore empties it and then
                        // makes it the selected slot.
                        heroSlotButton.button.onClick.AddListener(() =>
                        {
                            // Deselect all hero slots
                            SetAllHeroSlotSelected(this.selectedQuestObject, false, null);

                            // Mark as selected button
                            this.selectedSlot = heroSlotButton.slotNum;
                            this.SelectQuestObject(questUIItem);
                            this.RemoveHeroFromSelectedQuestSlot();

                            SetAllHeroSlotSelected(questUIItem, false, heroSlotButton);

                            this.SelectHeroSlot(heroSlotButton.slotNum);
                        });
                    }

                    questUIItem.completed.onClick.RemoveAllListeners();
                    questUIItem.completed.onClick.AddListener(() =>
                    {
                        // Collecting needs a free grid cell next to the hero quest building for
                        // the reward chest.
                        Entity entity = this.worldController.GetHeroQuestBuilding();
                        Cell cell = this.worldController.GetClosestEmptyCell(entity.grid.cell);

                        if (cell != null)
                        {
                            PlayerHeroQuestObject quest = dataProvider.GetPlayerQuestObjectByID(questUIItem.questData.id);
                            // Rewards are chosen from quest.powerLevel, so they are handed out
                            // before the quest record is reset.
                            this.GiveAllRewards(quest);

                            // Resetting to unlocked with the full completion time lets the same
                            // quest be run again.
                            quest.questState = "unlocked";
                            quest.remainingTime = questUIItem.questData.completionTime;

                            questUIItem.TrackHeroQuest("collect");

                            // Affinity quests are not repeated: their slots are emptied, the
                            // record is dropped and the whole quest list is reloaded. Other quests
                            // only refresh their item and the hero cards.
                            if (questUIItem.IsAffinityQuest())
                            {
                                questUIItem.RemoveAllHeroesFromSlots();
                                dataProvider.RemovePlayerHeroQuest(quest.id); // We no longer want to keep track of this quest.
                                UIDataContext.LoadAllHeroQuestsIntoContext();
                            }
                            else
                            {
                                questUIItem.UpdateItemState();
                                // Reloads cards for the currently selected quest and slot, which
                                // may belong to a different quest item than the one collected.
                                UIDataContext.LoadAllHeroesForHeroQuestIntoContext(this.worldController, selectedQuestObject.GetSlotTypeAffinity(selectedSlot));
                            }
                        }
                        else
                        {
                            // Without a free cell nothing is granted, and the generic popup
                            // explains the lack of space.
                            UIDataContext.instance.SetValue("ui.generic.popup.title", "No space", false);
                            UIDataContext.instance.SetValue("ui.generic.popup.description", "Cleanup some space to get the item", false);
                            draneDex.OpenPanelView("generic_popup", true);
                        }
                    });
                }

                // After every rebuild, selection returns to the first quest and its first slot.
                SelectQuestObject(0);
                SelectHeroSlot(0);
                UIDataContext.LoadAllHeroesForHeroQuestIntoContext(this.worldController, selectedQuestObject.GetSlotTypeAffinity(selectedSlot));
            };
        }

        private void SelectQuestObject(HeroQuestListItemBinding questItem)
        {
            var heroQuestList = this.mainHeroQuestPanelView.GetComponentInChildren<HeroQuestListComponentBinding>();
            HeroQuestListItemBinding[] questUIItems = heroQuestList.GetComponentsInChildren<HeroQuestListItemBinding>();

            // Finds the item's position among the current list children and selects by index.
            this.SelectQuestObject(System.Array.IndexOf(questUIItems, questItem));
        }

        private void SelectQuestObject(int questNum)
        {
            var heroQuestList = this.mainHeroQuestPanelView.GetComponentInChildren<HeroQuestListComponentBinding>();
            HeroQuestListItemBinding[] questUIItems = heroQuestList.GetComponentsInChildren<HeroQuestListItemBinding>();

            if (this.selectedQuestObject != null)
            {
                this.selectedQuestObject.selectedRoot.SetActive(false);
            }

            // The index wraps by the item count; with 3 items, questNum 4 selects item 1. The old
            // highlight has already been turned off.
            this.selectedQuestObject = questUIItems[questNum % questUIItems.Length];
            this.selectedQuestObject.selectedRoot.SetActive(true);
        }

        private void SelectHeroSlot(int slotNum)
        {
            // Without a selected quest there are no slots to choose from.
            if (this.selectedQuestObject == null) return;

            this.selectedSlot = slotNum;
            // Wraps by the slot count; with 4 slots, slotNum 5 becomes slot 1.
            this.selectedSlot = this.selectedSlot % this.selectedQuestObject.heroSlotContainers.Count;

            HeroSlotContainer selectedSlotContainer = this.selectedQuestObject.heroSlotContainers[this.selectedSlot];

            selectedSlotContainer.IsSelected = true;

            // Deselect all other hero slots
            SetAllHeroSlotSelected(this.selectedQuestObject, false, selectedSlotContainer);

            UIDataContext.LoadAllHeroesForHeroQuestIntoContext(this.worldController, selectedQuestObject.GetSlotTypeAffinity(selectedSlot));
        }

        /// <summary>
        /// Advances selectedSlot with wrap-around; with 3 slots, slot 2 moves to slot 0. OnClicked
        /// toggles the flag, so the new slot ends up selected only if it was unselected before.
        /// </summary>
        private void SelectNextHeroSlot()
        {
            HeroQuestListItemBinding selectedQuestUI = this.selectedQuestObject;

            if (selectedQuestUI != null)
            {
                this.selectedSlot++;
                this.selectedSlot = this.selectedSlot % selectedQuestUI.heroSlotContainers.Count;

                HeroSlotContainer selectedSlotContainer = selectedQuestUI.heroSlotContainers[this.selectedSlot];
                selectedSlotContainer.OnClicked();

                SetAllHeroSlotSelected(selectedQuestUI, false, selectedSlotContainer);
            }
        }

        /// <summary>
        /// Walks every quest item in the list and recomputes the power shown in its slots.
        /// </summary>
        private void RecalculateHeroPowerInAllSlots()
        {
            var heroQuestUIList = this.mainHeroQuestPanelView.GetComponentInChildren<HeroQuestListComponentBinding>();
            var heroQuestItems = heroQuestUIList.GetComponentsInChildren<HeroQuestListItemBinding>();

            foreach (var heroQuestItem in heroQuestItems)
            {
                heroQuestItem.RecalcAllHeroPowerInSlots();
            }
        }

        // When a Hero Card is clicked, add this hero to the selected slot of the selected quest
        private void SetupHeroCardButtons()
        {
            var heroCardList = this.heroCardRect.GetComponentInChildren<ListComponentBinding>();
            heroCardList.OnListItemsCreatedEvent += delegate ()
            {
                var heroCardListItems = heroCardList.GetComponentsInChildren<ListItemComponentBinding>();

                foreach (var card in heroCardListItems)
                {
                    // Cards without a Button child get no handler.
                    var cardButton = card.GetComponentInChildren<Button>();

                    if (cardButton != null)
                    {
                        cardButton.onClick.RemoveAllListeners();
                        cardButton.onClick.AddListener(() =>
                        {
                            // Three outcomes: a pedestal card opens the shop on chests; if the
                            // selected quest is in any state other than unlocked, the click is
                            // ignored; otherwise the card's hero type goes into the selected slot.
                            if (card.GetChildContextData<bool>("isPedestal"))
                            {
                                this.shopPanelController.SetLastSelectedPanel(ShopItemCategory.CHEST);
                                this.draneDex.ChangeState("shop_popup");
                            } 
                            else if (selectedQuestObject.GetChildContextData<string>("quest_state") != "unlocked")
                            {
                                return;
                            }
                            else
                            {
                                GameObjectType heroType = card.GetChildContextData<GameObjectType>("type");
                                this.AssignHeroToSelectedQuestSlot(heroType);
                            }
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Replaces any hero already in the selected slot and then moves on to the next slot, so
        /// clicking cards one after another fills the slots in order.
        /// </summary>
        private void AssignHeroToSelectedQuestSlot(GameObjectType type)
        {
            if (this.selectedQuestObject != null && this.selectedSlot != -1)
            {
                this.selectedQuestObject.RemoveHeroFromSlot(this.selectedSlot);
                this.selectedQuestObject.AddHeroToSlot(this.selectedSlot, type);
                this.SelectNextHeroSlot();
                // selectedSlot now points at the next slot, so the reloaded cards match that
                // slot's affinity.
                UIDataContext.LoadAllHeroesForHeroQuestIntoContext(this.worldController, selectedQuestObject.GetSlotTypeAffinity(selectedSlot));
            }
        }

        /// <summary>
        /// Empties the selected slot and reloads the hero cards for that slot's affinity.
        /// </summary>
        private void RemoveHeroFromSelectedQuestSlot()
        {
            if (this.selectedQuestObject != null && this.selectedSlot != -1)
            {
                this.selectedQuestObject.RemoveHeroFromSlot(this.selectedSlot);
                UIDataContext.LoadAllHeroesForHeroQuestIntoContext(this.worldController, this.selectedQuestObject.GetSlotTypeAffinity(this.selectedSlot));
            }
        }

        private void ClosePanel()
        {
            draneDex.ClosePanelView("hero_quest_panel_popup");
        }
        #region BASIC_DATA

        public override void OnRefresh()
        {
        }

        /// <summary>
        /// The lock states are updated before the list handlers are attached and the quest data is
        /// loaded, so the rebuilt items see the current states.
        /// </summary>
        public override void OnAppear()
        {            
            this.CheckAllQuestLockState();

            this.SetupHeroSlotButtons();
            this.SetupHeroCardButtons();
            this.LoadAllQuestData();

            GameTracker.TrackOpenHeroQuest();
        }

        /// <summary>
        /// Only quests saved as locked are checked. A quest becomes unlocked once its required
        /// level is at or below the player level: level 5 with player level 5 unlocks, and player
        /// level 4 keeps it locked.
        /// </summary>
        private void CheckAllQuestLockState()
        {
            List<PlayerHeroQuestObject> questData = this.dataProvider.GetAllSavedHeroQuestData();

            foreach (var quest in questData)
            {
                if (quest.questState == "locked")
                {
                    BrataRen.MergeKingdom.Data.HeroQuest heroQuest = this.dataProvider.GetHeroQuestById(quest.id);
                    quest.questState = heroQuest.level <= this.dataProvider.GetPlayerLevelForUI() ? "unlocked" : "locked";
                }
            }
        }

        public override void OnDisappear()
        {
            
        }

        private void LoadAllQuestData()
        {
            UIDataContext.LoadAllHeroQuestsIntoContext();
        }

        /// <summary>
        /// Each call subtracts the frame time from the remaining time of every in-progress quest.
        /// </summary>
        public void Update()
        {
            List<PlayerHeroQuestObject> playerQuestData = this.dataProvider.GetAllSavedHeroQuestData();

            int i = playerQuestData.Count;
            while (i-- > 0)
            {
                PlayerHeroQuestObject playerQuestObject = playerQuestData[i];
                if (playerQuestObject.questState == "in_progress")
                {
                    playerQuestObject.remainingTime -= Time.deltaTime;
                }

                // Any quest not yet completed whose remaining time is at or below zero is marked
                // completed, whatever state it was in. Its time is clamped to 0 and its list item
                // is refreshed.
                if (playerQuestObject.remainingTime <= 0 && playerQuestObject.questState != "completed")
                {
                    playerQuestObject.remainingTime = 0;
                    playerQuestObject.questState = "completed";

                    this.GetQuestUIItemByID(playerQuestObject.id).UpdateItemState();
                }

                // The display text reads Complete at zero; otherwise it is the formatted remaining
                // time.
                playerQuestObject.remainTimeFriendly = playerQuestObject.remainingTime <= 0 ? "Complete" :
                                                                                              MergeKingdomUtils.GetFormattedTime((float) playerQuestObject.remainingTime);
            }

            // Turns the selected quest's highlight back on whenever it is not active in the
            // hierarchy.
            if (this.selectedQuestObject != null && this.selectedQuestObject.selectedRoot != null)
            {
                if (!this.selectedQuestObject.selectedRoot.activeInHierarchy)
                {
                    this.selectedQuestObject.selectedRoot.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Linear search over the current list items by their bound id value; returns null when
        /// none matches.
        /// </summary>
        private HeroQuestListItemBinding GetQuestUIItemByID(string id)
        {
            var heroQuestUIList = this.mainHeroQuestPanelView.GetComponentInChildren<HeroQuestListComponentBinding>();
            var heroQuestUIItems = heroQuestUIList.GetComponentsInChildren<HeroQuestListItemBinding>();

            foreach (var questItem in heroQuestUIItems)
            {
                if (questItem.GetChildContextData<string>("id") == id)
                {
                    return questItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the reward package whose index equals the quest's powerLevel is used; with three
        /// packages and powerLevel 1, the second one is chosen, and a powerLevel outside the list
        /// gives nothing. Loot items and counts are parallel lists, and each item is added count
        /// times, so count 2 for an item adds it twice.
        /// </summary>
        private void GiveAllRewards(PlayerHeroQuestObject phqo)
        {
            BrataRen.MergeKingdom.Data.HeroQuest questData = this.dataProvider.GetHeroQuestById(phqo.id);
            List<string> lootItems = new List<string>();

            for (int i = 0; i < questData.rewardsList.Count; ++i)
            {
                if (phqo.powerLevel == i)
                {
                    string lootPackageID = questData.rewardsList[i];
                    LootDataVO lootData = this.dataProvider.GetLootData(lootPackageID);

                    if (lootData != null)
                    {
                        for (int j = 0; j < lootData.item.Count; ++j)
                        {
                            string itemID = lootData.item[j];
                            int amount = lootData.count[j];
                            for (int amt = 0; amt < amount; ++amt) { lootItems.Add(itemID); }
                        }
                    }
                }
            }

            // When there is any loot, one hero_quest_chest is spawned through the action
            // controller, and all the items are put in it.
            if (lootItems.Count > 0)
            {
                ActionData actionData = new ActionData();
                actionData.resultCount = 1;
                actionData.resultId = "hero_quest_chest";
                actionData.type = ActionType.SPAWN;
                // The first entity returned by the spawn action receives the loot container.
                Entity entityCreated = this.actionController.HandleAction(actionData, null, null)[0];
                entityCreated.AddLootContainer(lootItems);
            }
        }
        #endregion
    }
}

/*
 * Runs the discovery journal's chain view, listing every item of the selected discovery chain.
 * OnAppear writes one binding group per item under game.ui.discover.chain_item.N and publishes the
 * list. When the ListComponentBinding reports its items created, the constructor's hook gives each
 * label selection and unlock callbacks, fills its property icons and scrolls to the first item
 * waiting to be unlocked. Selecting opens the object details state. Unlocking rewrites that item's
 * bindings, refreshes counts on the HUD and summary controllers, advances the tutorial and plays
 * effects. OnDisappear clears the list and resets the scroll.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using System;

    using Data;

    using Framework;
    using Framework.DataBinding.UnityComponents;
    using Framework.GUI;
    using Framework.Services;
    using Framework.Tutorial;
    using Tracker;
    using UI;

    using UnityEngine;

    using SDKData = BrataRen.MergeKingdom.Data;

    /// <summary>
    /// The controller for the Discovery Journal Chain view
    /// </summary>
    public class DiscoveryJournalChainPanelController : IDraneDexController
    {
        /// <summary>
        /// Upper bound on property icons shown per item in this list. The object details panel
        /// shows all of them.
        /// </summary>
        public const int    DISPLAY_PROPERTY_COUNT = 2;

        AudioService audioService       = null;
        DraneDex draneDex                 = null;
        DataProvider dataProvider       = null;
        ObjectFactory objectFactory     = null;
        DraneDexPanelView panelView      = null;
        /// <summary>
        /// Root of the ListComponentBinding, whose children are the chain item labels. It is
        /// searched on each list build, unlock and finger update.
        /// </summary>
        GameObject      discoverRoot    = null;

        private DiscoveryJournalHUDController discoveryJournalHUDController;
        private VialOfKnowledgeController vialOfKnowledgeController;
        private DiscoveryJournalSummaryPanelController discoveryJournalSummaryController;
        /// <summary>
        /// Starting local position of the scroll content, captured once here so that OnDisappear
        /// can undo the tween-driven scroll.
        /// </summary>
        private Vector3 initPosOfScroll;

        public DiscoveryJournalChainPanelController(DiscoveryJournalHUDController discoveryJournalHUDController,
                                                    DiscoveryJournalSummaryPanelController discoveryJournalSummaryController,
                                                    VialOfKnowledgeController vialOfKnowledgeController)
        {
            this.discoveryJournalHUDController = discoveryJournalHUDController;
            this.discoveryJournalSummaryController = discoveryJournalSummaryController;
            this.vialOfKnowledgeController     = vialOfKnowledgeController;

            audioService  = ServiceLocator.Instance.GetService<AudioService>();
            dataProvider  = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex       = ServiceLocator.Instance.GetService<DraneDex>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            panelView = draneDex.GetPanelView("discovery_journal_chain_details");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("background").button.onClick.AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("back").button.onClick.AddListener(Back);

            initPosOfScroll = panelView.GetView("chainScrollContent").transform.localPosition;

            // All hook events.
            discoverRoot = panelView.GetView("listComponentBindingRect").gameObject;
            // The hook is attached once, here, and fires on every list rebuild, so labels created
            // by each rebuild are rewired to this controller. The properties for each label are
            // set from its bound id at that point.
            discoverRoot.GetComponent<ListComponentBinding>().OnListItemsCreatedEvent += delegate ()
            {
                var chainElements = discoverRoot.GetComponentsInChildren<DiscoveryChainElementLabel>();
                for (int i = 0; i < chainElements.Length; ++i)
                {
                    chainElements[i].selectionCallback = OnChainElementSelected;
                    chainElements[i].unlockCallback = OnChainElementUnlocked;
                    UpdateFingerUnlockSequence();
                    TryDisplayProperties(chainElements[i]);
                }
            };
        }

        /// <summary>
        /// Close and background both return to the game state, while Back returns to the chain
        /// summary.
        /// </summary>
        private void ClosePanel()
        {
            draneDex.ChangeState("game");
        }

        private void Back()
        {
            draneDex.ChangeState("discovery_journal_summary");
        }

        private void OnChainElementSelected(DiscoveryChainElementLabel chainElement)
        {
            // The selected element is stored before the state change, because the details panel's
            // OnAppear reads the selected chain element id when it shows.
            string itemId = UIDataContext.instance.GetValue<string>(chainElement.ContextPath + ".id");

            // Set selected chain element
            UIDataContext.SetSelectedChainElement(itemId);
            draneDex.ChangeState("discovery_journal_object_details");

            TutorialEvents e = dataProvider.GetData<TutorialEvents>("tutorial_events");
            TutorialSystem.Notify(e.moveNext);            

            // Tracked with the item id, the selected chain's display name and this panel's name.
            GameTracker.TrackDiscoveryUIInteraction(itemId, UIDataContext.GetSelectedDiscoveryChain().displayName, "discovery_journal_chain_details");
        }

        private void OnChainElementUnlocked(DiscoveryChainElementLabel chainElement)
        {
            string itemId = UIDataContext.instance.GetValue<string>(chainElement.ContextPath + ".id");

            // Everything below depends on this result. When it returns false, the press changes
            // nothing on screen.
            bool wasJustUnlocked = dataProvider.UnlockDiscoveredItem(itemId);
            if (wasJustUnlocked)
            {
                SDKData.ObjectDataVO itemData = dataProvider.GetObject(itemId);

                // Rewrites only this label's bindings in place, with no list rebuild. It fills in
                // the real image, name and short description, turns selection on and unlock off,
                // and sets the level as "lvl N", so level 3 gives "lvl 3".
                UIDataContext.SetDiscoverChainElement(chainElement.ContextPath + ".id",
                                                      chainElement.ContextPath + ".imagePath",
                                                      chainElement.ContextPath + ".displayName",
                                                      chainElement.ContextPath + ".description",
                                                      chainElement.ContextPath + ".selectionButton",
                                                      chainElement.ContextPath + ".unlockButton",
                                                      chainElement.ContextPath + ".level",
                                                      itemId, 
                                                      itemData.imagePath, 
                                                      itemData.displayName,
                                                      itemData.shortDescription,
                                                      true,
                                                      false,
                                                      string.Format("lvl {0}", itemData.level));

                // Properties and finger are refreshed after the unlock. This item now shows its
                // icons, and the finger moves to the next discovered but locked item.
                TryDisplayProperties(chainElement);
                UpdateFingerUnlockSequence();

                // Null is fine here because UpdateLockedItemCount doesn't read its argument.
                discoveryJournalHUDController.UpdateLockedItemCount(null);
                discoveryJournalSummaryController.UpdateDiscoveryCount();

                TutorialEvents e = dataProvider.GetData<TutorialEvents>("tutorial_events");
                TutorialSystem.Notify(e.moveNext);                                

                // The effect is parented with worldPositionStays false, so it moves with the label
                // when the list scrolls.
                GameObject particleFX = objectFactory.CreateParticleFX("discoveryUnlockItemFX", chainElement.particleFXPivot.position);
                particleFX.transform.SetParent(chainElement.particleFXPivot, false);

                audioService.PlayEffect("journal_discovery_revealed");
            }
        }

        /// <summary>
        /// Sets enableProperties to the item's unlocked state. For unlocked items with UI property
        /// data, it writes up to DISPLAY_PROPERTY_COUNT entries and publishes them as the label's
        /// properties list. With no data, it turns enableProperties back off. Locked items get only
        /// the flag, and their properties binding is left untouched.
        /// </summary>
        private void TryDisplayProperties(DiscoveryChainElementLabel chainElement)
        {
            string itemId = UIDataContext.instance.GetValue<string>(chainElement.ContextPath + ".id");

            bool isUnlocked = dataProvider.HasUnlockDiscoveredItem(itemId);
            UIDataContext.instance.SetValue(chainElement.ContextPath + ".enableProperties", isUnlocked);
            if (isUnlocked)
            {
                ElementUIProperty uiProperty = dataProvider.GetElementUIProperty(itemId);
                if (uiProperty != null)
                {
                    // The size is the smaller of the icon count and DISPLAY_PROPERTY_COUNT, so 5
                    // icons give 2, 1 icon gives 1 and 0 icons give no entries.
                    int size = (DISPLAY_PROPERTY_COUNT > uiProperty.propertyIcon.Count) ? uiProperty.propertyIcon.Count : DISPLAY_PROPERTY_COUNT;
                    // The image and quantity lists may be shorter than the icon list. Any missing
                    // entry becomes an empty string rather than an index error.
                    for (int i = 0; i < size; i++)
                    {
                        // Get Image Name
                        string image = ((uiProperty.propertyImage.Count - 1) >= i) ? uiProperty.propertyImage[i] : String.Empty;
                        // Get Quantity
                        string quantity = ((uiProperty.propertyQuantity.Count - 1) >= i) ? uiProperty.propertyQuantity[i] : String.Empty;
                        // Get Icon
                        string icon = ((uiProperty.propertyIcon.Count - 1) >= i) ? uiProperty.propertyIcon[i] : String.Empty;

                        // Game.Ui.Discover.Chain_Item.XX.PropertyItem.XX.image
                        string resultImagePath = chainElement.ContextPath + ".properties_item." + i + ".resultImagePath";
                        // Entries sit under the label's own context path, so entries for different
                        // labels never share a binding.
                        string quantityPath    = chainElement.ContextPath + ".properties_item." + i + ".quantity";
                        string iconPath        = chainElement.ContextPath + ".properties_item." + i + ".iconPath";

                        // The list shows no descriptions, so an empty description path and value
                        // are passed.
                        UIDataContext.SetUIElementProperty(resultImagePath,
                                                           quantityPath,
                                                           iconPath,
                                                           string.Empty,
                                                           image,
                                                           quantity,
                                                           icon,
                                                           string.Empty);
                    }

                    // Published only after every entry is written, so the list reads complete
                    // entries.
                    string binding = UIDataContext.BuildCommaSeparatedList("properties_item", size);
                    UIDataContext.instance.SetValue(chainElement.ContextPath + ".properties", binding);
                }
                else
                {
                    UIDataContext.instance.SetValue(chainElement.ContextPath + ".enableProperties", false);
                }
            }
        }

        /// <summary>
        /// Clears every finger, then walks the labels in order to the first one discovered but not
        /// unlocked. That label gets the finger, and the content tweens over one second to x =
        /// widthcount, the negative width of earlier labels. Labels at index Length-4 or later add
        /// no width. With 10 labels each 200 wide, a target at index 3 moves to -600, and one at
        /// index 8 stops at -1200, since only indices 0 to 5 count. If no label qualifies, nothing
        /// scrolls.
        /// </summary>
        private void UpdateFingerUnlockSequence()
        {
            var chainElements = discoverRoot.GetComponentsInChildren<DiscoveryChainElementLabel>();
            foreach (DiscoveryChainElementLabel chainElement in chainElements)
            {
                chainElement.DisableFingerIndicator();
            }

            float widthcount = 0;
            for (int i = 0; i < chainElements.Length; ++i)
            {
                DiscoveryChainElementLabel chainElement = chainElements[i];

                string itemId = UIDataContext.instance.GetValue<string>(chainElement.ContextPath + ".id");
                bool isDiscovered = dataProvider.HasDiscoveredItem(itemId);
                bool isUnlocked = dataProvider.HasUnlockDiscoveredItem(itemId);
                if (isDiscovered && !isUnlocked)
                {
                    chainElement.EnableFingerIndicator();

                    RectTransform container = panelView.GetView("chainScrollContent").GetComponent <RectTransform>();
                    // Running tweens on the content are cancelled first, so an earlier move can't
                    // compete with this one.
                    LeanTween.cancel(container.gameObject);
                    LeanTween.move(container, new Vector2(widthcount, 0), 1f);
                    break;
                }
                else if(i < chainElements.Length - 4)
                {
                    widthcount -= chainElement.GetComponent<RectTransform>().GetWidth();
                }
            }
        }

        /// <summary>
        /// Clears the list and resets the scroll, then rewrites every binding from current data.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        /// <summary>
        /// Needs a selected discovery chain, set before this state opens, for example by the HUD.
        /// </summary>
        public override void OnAppear()
        {
            SDKData.DiscoveryChain discoveryChain = UIDataContext.GetSelectedDiscoveryChain();
            
            // i ends as the element count and sizes the list. discoveredCount is stored with the
            // chain.
            int discoveredCount = 0;
            int i = 0;

            foreach (string elementId in discoveryChain.elementsId)
            {
                SDKData.ObjectDataVO prop = dataProvider.GetObject(elementId);

                string elementIdBinding             = "game.ui.discover.chain_item." + i + ".id";
                string elementImagePathBinding      = "game.ui.discover.chain_item." + i + ".imagePath";
                string elementDisplayNameBinding    = "game.ui.discover.chain_item." + i + ".displayName";
                string elementDescriptionBinding    = "game.ui.discover.chain_item." + i + ".description";
                string elementSelectionButtonBinding = "game.ui.discover.chain_item." + i + ".selectionButton";
                string elementUnlockButtonBinding    = "game.ui.discover.chain_item." + i + ".unlockButton";
                string elementLevelBinding           = "game.ui.discover.chain_item." + i + ".level";

                bool isDiscovered = dataProvider.HasDiscoveredItem(elementId);
                bool isUnlocked   = dataProvider.HasUnlockDiscoveredItem(elementId);

                // The two flags choose the values. Discovered and unlocked shows everything, with
                // selection on and unlock off. Discovered but locked shows no image, "???", "Tap
                // to discover", selection on, unlock on and no level. Undiscovered and locked
                // shows "???" and "Undiscovered", with selection off and unlock on. Unlocked but
                // undiscovered shows the real image, name and level with "Undiscovered", and both
                // buttons off.
                UIDataContext.SetDiscoverChainElement(elementIdBinding,
                                                      elementImagePathBinding,
                                                      elementDisplayNameBinding,
                                                      elementDescriptionBinding,
                                                      elementSelectionButtonBinding,
                                                      elementUnlockButtonBinding,
                                                      elementLevelBinding,
                                                      prop.id,
                                                      (isUnlocked) ? prop.imagePath : string.Empty,
                                                      (isUnlocked) ? prop.displayName : "???",
                                                      (isUnlocked && isDiscovered) ? prop.shortDescription : (isDiscovered ? "Tap to discover" : "Undiscovered"),
                                                      isDiscovered,
                                                      !isUnlocked, 
                                                      (isUnlocked) ? string.Format("lvl {0}", prop.level) : string.Empty);

                if (isDiscovered)
                {
                    discoveredCount++;
                }

                ++i;
            }

            // Publishing the list lets the list binding build the labels. The chain is then stored
            // with its real discovered count, and the summary recounts.
            string binding = UIDataContext.BuildCommaSeparatedList("game.ui.discover.chain_item", i);
            UIDataContext.SetDiscoverChainList(binding);
            UIDataContext.SetSelectedDiscoveryChainAndCount(discoveryChain, discoveredCount);

            discoveryJournalSummaryController.UpdateDiscoveryCount();
        }
        public override void OnDisappear()
        {
            // Two writes in a row make the list value change even when it was already empty, so
            // anything reacting to changes sees the clear.
            UIDataContext.SetDiscoverChainList(",");
            UIDataContext.SetDiscoverChainList(string.Empty);

            // Undoes the tween scroll so the next appearance starts from the original position.
            panelView.GetView("chainScrollContent").transform.localPosition = initPosOfScroll;
        }
    }
}

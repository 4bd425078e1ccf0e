/*
 * Builds and runs the discovery journal summary panel. On appear it walks every discovery chain,
 * works out each chain's preview image, discovered count, lock and completion flags and progress,
 * writes them under indexed paths in the shared UI data context, publishes the list of those
 * paths, and then computes journal-wide totals. The list binding recreates its item views whenever
 * that list changes. The constructor subscribes to that recreation so each item's button opens the
 * chain details state for that chain, using the values this panel stored for it. Disappearing
 * resets the scroll position and clears the published list.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DiscoveryJournalSummaryPanelController : IDraneDexController
    {
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private DraneDexPanelView panelView;
        /// <summary>
        /// Local position of the list container when the panel was built, put back on each
        /// disappear so the list reopens scrolled to its start.
        /// </summary>
        private Vector3 initPosOfScroll;
        private GameObject chainContainer;

        public DiscoveryJournalSummaryPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("discovery_journal_summary");
            panelView.AssignController(this);

            // The close button and the background both return the game to the "game" state.
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(ClosePanel);

            panelView.GetView<DraneDexButtonView>("background").button.onClick.AddListener(ClosePanel);

            chainContainer = panelView.GetView("listComponentBindingRect").gameObject;
            initPosOfScroll = chainContainer.transform.localPosition;
            // The list binding destroys and recreates item views, so button handlers must be
            // attached again each time the items are built rather than once here.
            chainContainer.GetComponent<ListComponentBinding>().OnListItemsCreatedEvent += () =>
            {
                ListItemComponentBinding[] chains =
                    chainContainer.GetComponentsInChildren<ListItemComponentBinding>();

                foreach (ListItemComponentBinding chain in chains)
                {
                    // The true argument includes inactive children, so the button is found even
                    // while the item is hidden.
                    Button button = chain.GetComponentInChildren<Button>(true);
                    // Clearing first keeps a reused button from stacking several selection
                    // handlers and firing OnChainSelected more than once per tap.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => { OnChainSelected(chain); });
                }
            };
        }

        private void ClosePanel()
        {
            draneDex.ChangeState("game");
        }

        /// <summary>
        /// Reads the chain data and discovered count that OnAppear stored under the item's context
        /// path, hands them to the data context as the current selection, and then switches to the
        /// chain details state that reads that selection.
        /// </summary>
        private void OnChainSelected(ListItemComponentBinding selectedChain)
        {
            var chainData = UIDataContext.instance.GetValue<DiscoveryChain>(selectedChain.ContextPath + ".chainData");
            int discoverCount = UIDataContext.instance.GetValue<int>(selectedChain.ContextPath + ".discoverCount");
            UIDataContext.SetSelectedDiscoveryChainAndCount(chainData, discoverCount);
            draneDex.ChangeState("discovery_journal_chain_details");
            TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
            // Advances any tutorial waiting on a chain being opened.
            TutorialSystem.Notify(tutorialEvents.moveNext);
            GameTracker.TrackDiscoveryUIInteraction(string.Empty, chainData.displayName, "discovery_journal_summary");
        }

        /// <summary>
        /// Recomputes the journal totals: discovered elements against all elements, and chains with
        /// at least one discovered element against all chains. For example, chains of 4 and 3
        /// elements with 2 and 0 discovered give 2/7 objects and 1/2 chains.
        /// </summary>
        public void UpdateDiscoveryCount()
        {
            List<DiscoveryChain> discoveryChainsData = dataProvider.GetData<DiscoveryChainRoot>("discovery_journal_data").root;
            int totalCount = 0;
            int completedChains = 0;
            int totalElements = 0;
            foreach (var chainData in discoveryChainsData)
            {
                var discoveredItems = 0;
                for (var i = chainData.elementsId.Count - 1; i >= 0; --i)
                {
                    var mapElement = chainData.elementsId[i];
                    if (dataProvider.HasDiscoveredItem(mapElement))
                    {
                        ++discoveredItems;
                    }
                }

                totalCount += discoveredItems;
                totalElements += chainData.elementsId.Count;

                // A chain counts here as soon as any of its elements is discovered, not only when
                // all of them are.
                if (discoveredItems != 0)
                {
                    ++completedChains;
                }

            }
            UIDataContext.SetTotalDiscoveredObjects(totalCount, totalElements);
            UIDataContext.SetTotalDiscoveredChains(completedChains, discoveryChainsData.Count);
        }

        /// <summary>
        /// Runs the teardown before the rebuild, so the scroll position is reset and the old list
        /// is cleared before new values are written.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        /// <summary>
        /// Writes one group of bound values per chain, in data order, with the index in the path
        /// matching the chain's position in the list.
        /// </summary>
        public override void OnAppear()
        {
            List<DiscoveryChain> discoveryChainsData = dataProvider.GetData<DiscoveryChainRoot>("discovery_journal_data").root;
            int index = 0;
            foreach (DiscoveryChain chainData in discoveryChainsData)
            {
                var previewPath = "game.ui.discovery.chain_item." + index + ".preview";
                var lockedPath = "game.ui.discovery.chain_item." + index + ".locked";
                var namePath = "game.ui.discovery.chain_item." + index + ".name";
                var descrPath = "game.ui.discovery.chain_item." + index + ".descr";
                var progressPath = "game.ui.discovery.chain_item." + index + ".discoverProgress";
                var progressTextPath = "game.ui.discovery.chain_item." + index + ".discoverProgress.text";
                var completePath = "game.ui.discovery.chain_item." + index + ".complete";
                var discoverCountPath = "game.ui.discovery.chain_item." + index + ".discoverCount";
                var chainDataPath = "game.ui.discovery.chain_item." + index + ".chainData";
                var lockedItemsPath = "game.ui.discovery.chain_item." + index + ".hasLockedItems";
                var name = chainData.displayName;
                var descr = chainData.shortDescription;
                string preview = string.Empty;
                var locked = false;
                var progress = 0f;
                var progressText = string.Empty;
                var complete = false;
                int discoveredCount = 0;
                bool isImagePathSet = false;
                bool hasLockedItems = false;
                // Scans from the last element to the first, so the preview comes from the
                // highest-index element that passes HasUnlockDiscoveredItem; the flag stops later,
                // lower-index hits from replacing it.
                for (var i = chainData.elementsId.Count - 1; i >= 0; --i)
                {
                    var mapElement = chainData.elementsId[i];
                    if (dataProvider.HasUnlockDiscoveredItem(mapElement) && !isImagePathSet)
                    {
                        preview = dataProvider.GetObject(mapElement).imagePath;
                        isImagePathSet = true;
                    }
                    if (dataProvider.HasDiscoveredItem(mapElement))
                    {
                        ++discoveredCount;
                        // Marks the chain when some discovered element fails
                        // HasUnlockDiscoveredItem; once true it stays true for this chain.
                        if (!hasLockedItems && dataProvider.HasUnlockDiscoveredItem(mapElement) == false)
                        {
                            hasLockedItems = true;
                        }
                    }
                }

                // Example with 4 elements and 3 discovered: locked false, complete false, progress
                // 0.75, text "3/4". A chain with no elements counts as both locked and complete,
                // and its progress is 0/0 in float math.
                locked = discoveredCount == 0;
                complete = discoveredCount == chainData.elementsId.Count;
                progress = (1.0f * discoveredCount) / chainData.elementsId.Count;
                progressText = string.Format("{0}/{1}", discoveredCount, chainData.elementsId.Count);

                // The paths above were built before this increment, so the group is still written
                // under the current chain's index.
                ++index;
                UIDataContext.SetDiscoveryChainGroup(previewPath, lockedPath, namePath, descrPath,
                    progressPath, progressTextPath, completePath, discoverCountPath, chainDataPath, lockedItemsPath,
                    preview, locked, name, descr, progress, progressText, complete, discoveredCount, chainData, hasLockedItems);
            }

            // Publishes the list of item paths built from the prefix and chain count; the list
            // binding reads this to create one item per chain.
            var discoverChainList = UIDataContext.BuildCommaSeparatedList("game.ui.discovery.chain_item", discoveryChainsData.Count);
            UIDataContext.SetDiscoverAllChainsList(discoverChainList);

            // Runs after the per-chain writes so the totals come from the same pass over the data.
            UpdateDiscoveryCount();
        }

        public override void OnDisappear()
        {

            MonoBehaviour contentContainer = panelView.GetView("listComponentBindingRect");
            contentContainer.transform.localPosition = initPosOfScroll;

            // A comma is written before the empty string, so the list value changes twice and ends
            // empty.
            UIDataContext.SetDiscoverAllChainsList(",");
            UIDataContext.SetDiscoverAllChainsList(string.Empty);
        }
    }
}

/*
 * Handles the top-bar discovery journal button, whose two visual states both open the journal. It
 * subscribes to discovery events from ObjectFactory and HealController and to entity destruction.
 * A discovery raises an internal counter and switches the button to its "discover" state.
 * Destroying the phoenix_tree_0 entity while the button is disabled enables it with an effect.
 * Opening the journal goes straight to the chain holding the last discovered item, or to the
 * summary when there is none, and resets the counter.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using System;
    using System.Collections.Generic;

    using Data;

    using Framework;
    using Framework.GUI;
    using Framework.Services;

    public class DiscoveryJournalHUDController
    {
        DataProvider dataProvider   = null;
        DraneDex draneDex             = null;
        ObjectFactory objectFactory = null;

        public int lockedItemCount { get; private set; }
        private string lastDiscoveredItemId;
        /// <summary>
        /// Incremented by each UpdateLockedItemCount call, including the constructor's, and reset
        /// to zero when the journal opens.
        /// </summary>
        private int currDiscoverCount;

        public DiscoveryJournalHUDController()
        {
            dataProvider  = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex       = ServiceLocator.Instance.GetService<DraneDex>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            DraneDexPanelView panelView = draneDex.GetPanelView("top_bar");
            panelView.GetView<DraneDexButtonView>("discoveryJournalNormalState").button.onClick.AddListener(OpenDiscoveryJournal);
            panelView.GetView<DraneDexButtonView>("discoveryJournalDiscoverState").button.onClick.AddListener(OpenDiscoveryJournal);

            // This start-up call already puts the button in the discover state. Whether the button
            // is active comes from IsJournalEnabled.
            UpdateLockedItemCount(null);
            UIDataContext.SetActiveJournalHUDButton(dataProvider.IsJournalEnabled());

            // These are static events, so this instance hears every discovery, whichever object
            // raised it.
            ObjectFactory.WillDiscoverEntity += delegate(ObjectDataVO objectData)
            {
                UpdateLockedItemCount(objectData);
            };

            HealController.WillDiscoverEntity += delegate (ObjectDataVO objectData)
            {
                UpdateLockedItemCount(objectData);
            };

            ObjectFactory.OnDestroyEntity += TryUnlockDiscoveryButton;
        }

        ~DiscoveryJournalHUDController()
        {
            ObjectFactory.WillDiscoverEntity -= delegate(ObjectDataVO objectData)
            {
                UpdateLockedItemCount(objectData);
            };

            HealController.WillDiscoverEntity -= delegate (ObjectDataVO objectData)
            {
                UpdateLockedItemCount(objectData);
            };

            ObjectFactory.OnDestroyEntity -= TryUnlockDiscoveryButton;
        }

        /// <summary>
        /// Ignores its argument. Each call bumps currDiscoverCount, writes 0 as the total of
        /// discovered locked objects and sets the button state to "discover".
        /// </summary>
        public void UpdateLockedItemCount(ObjectDataVO objectDataVo)
        {
            currDiscoverCount++;
            UIDataContext.SetTotalDiscoveredLockedObjects(0);              
            UIDataContext.SetJournalHUDButtonState("discover");
        }

        /// <summary>
        /// Only the entity with gameObject id phoenix_tree_0 counts, and only while the
        /// enableButton binding is false, so the effect plays once per disabled period.
        /// </summary>
        private void TryUnlockDiscoveryButton(Entitas.Entity entity)
        {
            if (entity.gameObject.id.Equals("phoenix_tree_0") && UIDataContext.instance.GetValue<bool>("game.ui.discovery.enableButton") == false)
            {
                UIDataContext.SetActiveJournalHUDButton(true);
                objectFactory.CreateParticleFX("discoveryGainFX", entity.GetPosition());
            }
        }

        private void OpenDiscoveryJournal()
        {
            // A null or empty id means no pending discovery, and the summary opens instead.
            lastDiscoveredItemId = dataProvider.GetLastDiscoveredItemForJournal();

            if (!string.IsNullOrEmpty(lastDiscoveredItemId))
            {
                OpenChainWithLockedItem();
            }
            else
            {
                draneDex.ChangeState("discovery_journal_summary");
            }

            currDiscoverCount = 0;
            UIDataContext.SetTotalDiscoveredLockedObjects(0);
        }

        /// <summary>
        /// Picks the first chain, in data order, whose element list contains the last discovered
        /// id. It stores that chain with a count of 0 and opens its details, and the chain panel's
        /// OnAppear then stores the real count. If no chain contains the id, nothing opens.
        /// </summary>
        private void OpenChainWithLockedItem()
        {
            List<DiscoveryChain> chains = dataProvider.GetData<DiscoveryChainRoot>("discovery_journal_data", null).root;

            foreach (DiscoveryChain discoveryChain in chains)
            {
                int discoveredCount = 0;
                bool isChainDiscovered = discoveryChain.elementsId.Contains(lastDiscoveredItemId);
                if (isChainDiscovered)
                {
                    UIDataContext.SetSelectedDiscoveryChainAndCount(discoveryChain, discoveredCount);
                    draneDex.ChangeState("discovery_journal_chain_details");
                    break;
                }
            }
        }
    }
}

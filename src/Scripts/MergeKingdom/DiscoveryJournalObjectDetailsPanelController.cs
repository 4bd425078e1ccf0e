/*
 * Shows the details of the chain element selected in the chain panel. OnAppear loads that
 * element's object data into the bindings, appends its display name to the chain path for the
 * title, and lists every UI property that has a non-empty icon, descriptions included. Close and
 * background return to the game, while back returns to the chain view. OnDisappear clears the
 * property list and resets the scroll, and OnRefresh runs both to rebuild.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using System;
    using Data;

    using Framework;
    using Framework.GUI;
    using Framework.Services;
    using SDKData = BrataRen.MergeKingdom.Data;

    using UnityEngine;

    /// <summary>
    /// The controller for the Discovery Journal Chain Element details.
    /// </summary>
    public class DiscoveryJournalObjectDetailsPanelController : IDraneDexController
    {
        DraneDex draneDex            = null;
        DataProvider dataProvider  = null;

        DraneDexPanelView panelView = null;
        /// <summary>
        /// Captured once in the constructor, so OnDisappear can put the scroll content back.
        /// </summary>
        private Vector3 initPosOfScroll;

        public DiscoveryJournalObjectDetailsPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex      = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("discovery_journal_object_details");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("background").button.onClick.AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("back").button.onClick.AddListener(Back);
            // Read after the panel is fetched; the view must exist at construction time.
            initPosOfScroll = panelView.GetView("chainScrollContent").transform.localPosition;
        }

        private void ClosePanel()
        {
            draneDex.ChangeState("game");
        }

        private void Back()
        {
            draneDex.ChangeState("discovery_journal_chain_details");
        }

        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            // Depends on the id stored when a chain label was selected. It is looked up afresh on
            // each appearance, so a new selection shows correctly.
            string itemId = UIDataContext.GetSelectedChainElementId();
            SDKData.ObjectDataVO item = dataProvider.GetObject(itemId);

            UIDataContext.UpdateSelectedChainObject(item);

            string discoveryPath = UIDataContext.instance.GetValue<string>("game.ui.discovery.chain.path");
            // The title joins the current chain path and the item name with "/", so a path "A" and
            // an item "B" give "A/B".
            discoveryPath = discoveryPath + "/" + item.displayName;
            UIDataContext.SetDiscoveryTitlePath(discoveryPath);

            ShowUIProperties(itemId);
        }

        /// <summary>
        /// Writes one entry per icon index i under property_item.i, and skips indices whose icon is
        /// null or empty. The list length is still the full icon count: icons "x", "", "y" write
        /// entries 0 and 2, and the list names three entries. Without property data, the properties
        /// binding is left as OnDisappear last set it.
        /// </summary>
        private void ShowUIProperties(string objectId)
        {
            ElementUIProperty uiProperty = dataProvider.GetElementUIProperty(objectId);
            if (uiProperty != null)
            {
                // The image, quantity and description lists may be shorter than the icon list.
                // Missing entries become empty strings.
                for (int i = 0; i < uiProperty.propertyIcon.Count; i++)
                {
                    if (!string.IsNullOrEmpty(uiProperty.propertyIcon[i]))
                    {
                        // Get Image Name
                        string image = (uiProperty.propertyImage.Count - 1 >= i) ? uiProperty.propertyImage[i] : string.Empty;
                        // Get Quantity
                        string quantity = (uiProperty.propertyQuantity.Count - 1 >= i) ? uiProperty.propertyQuantity[i] : string.Empty;
                        // Get Icon
                        string icon = (uiProperty.propertyIcon.Count - 1 >= i) ? uiProperty.propertyIcon[i] : string.Empty;
                        // Get Description
                        string description = (uiProperty.propertyDescription.Count - 1 >= i) ? uiProperty.propertyDescription[i] : string.Empty;

                        // Game.Ui.Discover.Element.PropertyItem.XX.image
                        string resultImagePath = "game.ui.discovery.chain.element.property_item." + i + ".resultImagePath";
                        string quantityPath = "game.ui.discovery.chain.element.property_item." + i + ".quantity";
                        string iconPath = "game.ui.discovery.chain.element.property_item." + i + ".iconPath";
                        string descPath = "game.ui.discovery.chain.element.property_item." + i + ".description";

                        UIDataContext.SetUIElementProperty(resultImagePath,
                                                           quantityPath,
                                                           iconPath,
                                                           descPath,
                                                           image,
                                                           quantity,
                                                           icon,
                                                           description);
                    }
                }

                // Published after all entries are written, so the list reads them complete.
                string binding = UIDataContext.BuildCommaSeparatedList("game.ui.discovery.chain.element.property_item", uiProperty.propertyIcon.Count);
                UIDataContext.instance.SetValue("game.ui.discovery.chain.element.properties", binding);
            }
        }

        public override void OnDisappear()
        {
            // Trick to trigger a redraw.
            UIDataContext.instance.SetValue("game.ui.discovery.chain.element.properties", ",");
            // Undoes any scrolling done while the panel was open.
            panelView.GetView("chainScrollContent").transform.localPosition = initPosOfScroll;
        }
    }
}

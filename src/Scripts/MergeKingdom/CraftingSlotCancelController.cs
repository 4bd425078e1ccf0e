/*
 * Controls the cancel_crafting_slot confirmation panel. The constructor wires its yes and no
 * buttons. The caller sets targetCraftingSlot and registers a handler. Yes passes that slot to the
 * handler and then closes the panel, while no only closes it.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using System;

    using Framework.DataBinding.UnityComponents;
    using Framework.Services;
    using Framework.GUI;

    using Data;
    using Framework;

    public class CraftingSlotCancelController : IDraneDexController
    {
        /// <summary>
        /// This slot is what the handler receives. Set it before the yes button is pressed, or the
        /// handler receives null.
        /// </summary>
        public CraftingSlotController targetCraftingSlot;

        DraneDex draneDex          = null;
        DataProvider dataProvider = null;

        DraneDexPanelView panelView = null;

        Action<CraftingSlotController> onCancelHandler = null;

        public CraftingSlotCancelController()
        {
            draneDex      = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            panelView = draneDex.GetPanelView("cancel_crafting_slot");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("cancelCraftingYes").AddListener(OnCancelCrafting);
            panelView.GetView<DraneDexButtonView>("cancelCraftingNo").AddListener(OnDeclineCancel);
        }

        /// <summary>
        /// Only one handler is held, so each call replaces the previous one.
        /// </summary>
        public void SetOnCancelHandler(Action<CraftingSlotController> handler)
        {
            onCancelHandler = handler;
        }

        public void ClearOnCancelHandler()
        {
            onCancelHandler = null;
        }

        void OnDeclineCancel()
        {
            draneDex.ClosePanelView("cancel_crafting_slot");
        }

        /// <summary>
        /// The handler runs first, if one is set, and then the panel closes. With no handler, yes
        /// behaves like no.
        /// </summary>
        void OnCancelCrafting()
        {
            //Call the cancel method here
            onCancelHandler?.Invoke(targetCraftingSlot);

            draneDex.ClosePanelView("cancel_crafting_slot");
        }

        public override void OnRefresh() { }

        public override void OnAppear() { }

        public override void OnDisappear() { }
    }
}

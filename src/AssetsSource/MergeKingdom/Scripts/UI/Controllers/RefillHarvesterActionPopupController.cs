/*
 * Runs the top bar's full worker-action refill popup. The top bar's refill button opens the
 * "refill_actions" state. On appear, the popup shows the configured hard-currency cost. Pressing
 * refill either spends that cost and applies a worker action through the ActionController, or
 * sends the player to the gem shop when funds are short.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class RefillHarvesterActionPopupController : IDraneDexController
    {
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private ActionController actionController;

        public RefillHarvesterActionPopupController(ActionController actionController)
        {
            this.actionController = actionController;
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView panelView = this.draneDex.GetPanelView("refill_worker_action");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("a_close").AddListener(Close);
            panelView.GetView<DraneDexButtonView>("refill").AddListener(Purchase);
            draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("refill").AddListener(() =>
            {
                this.draneDex.ChangeState("refill_actions");
            });
        }

        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            // The cost is read from the game config both here and in Purchase, so the shown price
            // and the charged price come from the same setting.
            int refillCost = this.dataProvider.GetGameConfig().harvesterFullRefilllCost;
            UIDataContext.instance.SetValue("game.ui.player.worker_actions.refillCost", refillCost);
        }

        public override void OnDisappear()
        {

        }

        private void Close()
        {
            this.draneDex.ChangeState("game");
        }

        /// <summary>
        /// With enough hard currency, the cost is deducted by adding its negative, a WORKER_ACTION
        /// is handed to the ActionController, the spend is tracked and the popup closes. Otherwise
        /// nothing is charged: the currency shop opens, slides to the first gem pack and logs a
        /// store-open event.
        /// </summary>
        private void Purchase()
        {
            int refillCost = this.dataProvider.GetGameConfig().harvesterFullRefilllCost;
            if (this.dataProvider.HasHC(refillCost))
            {
                this.dataProvider.AddHardCurrency(-1 * refillCost);
                ActionData actionData = new ActionData();
                actionData.resultCount = 7122;
                actionData.type = ActionType.WORKER_ACTION;
                actionController.HandleAction(actionData, -1, -1, Vector3.zero, null, null);
                EconomyTracker.TrackSpend("gem", "refill_worker", refillCost, "null", "null", -1);
                Close();
            }
            else
            {
                this.draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "worker_refill");
            }
        }
    }
}

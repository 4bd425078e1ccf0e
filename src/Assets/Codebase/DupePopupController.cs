/*
 * Runs the popup for an entity that is duplicating another object. On appear it reads the selected
 * entity from the UI data context and shows the duplicated object's name, image, level and gem
 * price. As an Entitas execute system it updates the countdown text and slider each tick while an
 * entity is selected, and closes the popup once that entity loses its dupe or timed action. Buying
 * spends the gems and runs a spawn action for the duplicated object on the entity; without enough
 * gems it opens the gem shop instead.
 */
using UnityEngine.Events;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DupePopupController : IDraneDexController, Entitas.IExecuteSystem
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private ActionController actionController;

        /// <summary>
        /// Entity the popup shows; null while closed, which also stops Execute from updating
        /// anything.
        /// </summary>
        private Entitas.Entity selected;

        public DupePopupController(ActionController actionController)
        {
            this.actionController = actionController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("dupe_popup");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
            panelView.GetView<DraneDexButtonView>("buy").button.onClick.AddListener(OnBuyDupe);
        }

        private void Close()
        {
            draneDex.ClosePanelView("dupe_popup");
            selected = null;
            GameTracker.TrackUI("dupe_panel_close", "dupe_panel");
        }

        public override void OnRefresh()
        {
            // A refresh rebinds the popup by running the appear logic again.
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            selected = UIDataContext.instance.GetValue<Entitas.Entity>("ui.popup.dupe.selected");
            // Closes at once if the entity is missing or not duplicating, so the lines below can
            // rely on its dupe data.
            if (selected == null || !selected.hasDupe || !selected.hasTimedAction)
            {
                Close();
                return;
            }

            var vo = dataProvider.GetObject(selected.dupe.dupedObjectId);
            UIDataContext.instance.SetValue("ui.popup.dupe.title", vo.displayName, false);
            UIDataContext.instance.SetValue("ui.popup.dupe.image", vo.imagePath, false);
            UIDataContext.instance.SetValue("ui.popup.dupe.level", string.Format("lvl {0}", vo.level), false);
            UIDataContext.instance.SetValue("ui.popup.dupe.price", selected.dupe.dupePrice, false);
            GameTracker.TrackUI("dupe_panel_open", "game");
        }

        public override void OnDisappear()
        {
        }

        public void Execute()
        {
            if (selected != null)
            {
                if (selected.hasDupe && selected.hasTimedAction)
                {
                    UIDataContext.instance.SetValue("ui.popup.dupe.time.text",
                        MergeKingdomUtils.GetFormattedTime(selected.timedAction.targetTime), false);
                    // The slider is targetTime divided by initTime, e.g. 30 of 120 gives 0.25.
                    UIDataContext.instance.SetValue("ui.popup.dupe.time.slider",
                        (selected.timedAction.targetTime / selected.timedAction.initTime), false);
                }
                else
                {
                    Close();
                }
            }
        }

        private void OnBuyDupe()
        {
            if (selected != null && selected.hasDupe)
            {
                // Both tracking calls and SpendGem read dupePrice, so it is overwritten with -1
                // only after them.
                if (dataProvider.HasHC(selected.dupe.dupePrice))
                {
                    var objectData = dataProvider.GetObject(selected.dupe.dupedObjectId);
                    GameTracker.TrackDupe("purchase", (int) selected.timedAction.targetTime,
                        objectData.objectType.ToString(), objectData.id, objectData.level, selected.dupe.dupePrice,
                        selected.gameObject.uniqueId, false);
                    EconomyTracker.TrackSpend("gem", "dupe", selected.dupe.dupePrice, objectData.objectType.ToString(),
                        objectData.id, objectData.level);
                    dataProvider.SpendGem(selected.dupe.dupePrice);
                    selected.dupe.dupePrice = -1;

                    var dupeAction = new ActionData();
                    dupeAction.type = ActionType.SPAWN;
                    dupeAction.resultCount = 1;
                    dupeAction.id = "dupe_spawn";
                    dupeAction.resultId = selected.dupe.dupedObjectId;
                    // Unlike the dungeon loot box spawn, this action sets destroyTrigger on the
                    // entity it is applied to.
                    dupeAction.destroyTrigger = true;
                    dupeAction.resultFX = "dupeFX";
                    actionController.HandleAction(dupeAction, selected, null);
                    Close();
                }
                else
                {
                    // With too few gems the currency shop opens scrolled to gem packs, and the
                    // popup keeps its selection.
                    draneDex.ChangeState("currency_shop_popup");
                    ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
                    EconomyTracker.TrackStoreFunnel("storeOpen", "null", "dupe_panel", -1);
                }
            }
        }
    }
}

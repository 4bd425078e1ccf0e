/*
 * Sells hard-currency skips for board objects with running timers and keeps their countdown
 * widgets on screen. Tap and drag callbacks set or clear a single selected entity; a tap-up that
 * passes the eligibility checks gives that entity the large widget with a purchase callback. Each
 * Execute refreshes the selected widget's fill, time text and cost, then walks healed grid objects
 * that carry timers. Flagged ones get the small widget and the rest have their context UI
 * disabled. Initialize must run before taps arrive, because the eligibility check and the purchase
 * use the services it fetches.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    public class SpeedUpContextUIController : IInitializeSystem, IExecuteSystem, TapHandler, DragHandler
    {
        ContextUIController contextUIController;
        DataProvider dataProvider;
        DraneDex draneDex;

        /// <summary>
        /// Entity that owns the large widget, or null when none does; Execute skips it while
        /// walking the other timed objects.
        /// </summary>
        Entity selected;

        public SpeedUpContextUIController(ContextUIController contextUIController)
        {
            this.contextUIController = contextUIController;
        }

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            // Any new press clears the selection, so a tap-up on an ineligible target leaves
            // nothing selected, and Execute then treats the previous entity like any other timed
            // object.
            selected = null;
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            // Eligible only if the target has a game object, is not a gem chest, is allowed by the
            // data provider, has an enabled timer, and has either no container or one that is not
            // full.
            var isSpeedUpEnabled = tapped != null &&
                                   tapped.hasGameObject &&
                                   !tapped.hasGemChest30Day &&
                                   dataProvider.CanSpeedUp(tapped.gameObject.id) &&
                                   tapped.hasTimedAction &&
                                   tapped.timedAction.enabled &&
                                   (!tapped.hasObjectContainer || (tapped.hasObjectContainer && !tapped.objectContainer.IsFull()));

            if (isSpeedUpEnabled)
            {
                selected = tapped;
                // The widget is assigned only here; later frames update it in place through
                // UpdateSpeedUpForSelected.
                SetupSpeedUpForSelected(selected);
            }
            else
            {
                selected = null;
            }

            return false;
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            selected = null;

            return false;
        }

        public bool Drag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {

            return false;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        }

        public void Execute()
        {
            UpdateSpeedUpForSelected();

            // Objects that are not healed or not on the grid are left out of this pass, so their
            // widgets are never touched here.
            var timed = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.TimedAction, GameMatcher.Grid, GameMatcher.EntityIsHealed));
            for (int i = 0; i < timed.Length; i++)
            {
                var unselected = timed[i];
                if (selected == unselected || unselected.hasGemChest30Day)
                {
                    continue;
                }

                // A flagged object whose timer is disabled gets no update at all, so its current
                // widget is left as it is.
                if (unselected.isShowUnselectSpeedUpHUD)
                    UpdateSpeedUpForUnselected(unselected);
                else
                    contextUIController.DisableContextUI(unselected.transform);

            }
        }

        void UpdateSpeedUpForUnselected(Entity entity)
        {
            if (entity != null)
            {
                if (entity.hasTimedAction && entity.timedAction.enabled)
                {
                    HCSpeedUpContextUI contextUI = contextUIController.AssignContextUI<HCSpeedUpContextUI>("speedUp", entity.transform);
                    contextUI.SetFill(entity.timedAction.targetTime, entity.timedAction.initTime);
                    contextUI.text.text = MergeKingdomUtils.GetFormattedTime(entity.timedAction.targetTime);
                }
            }
        }

        void SetupSpeedUpForSelected(Entity entity)
        {
            if (entity != null)
            {
            	HCSpeedUpContextUI contextUI = contextUIController.AssignContextUI<HCSpeedUpContextUI>("speedUpBig", entity.transform);
				// The price is worked out when the button is clicked, from the time still
				// remaining, so the amount charged follows the countdown rather than the time left
				// at setup.
				contextUI.SetCallback(() =>
				{
					int cost = MergeKingdomUtils.GetTimedCost(entity.timedAction.targetTime,dataProvider.GetHCPerMinuteCost(entity.gameObject.id));
					SpeedUpAction(entity, cost);
				});
            }
            
			

        }

        /** Object speed up */
        void UpdateSpeedUpForSelected()
        {

			if (selected != null &&
				selected.hasGameObject && 
				selected.hasTimedAction && 
				selected.timedAction.enabled)
			{
				HCSpeedUpContextUI contextUI = contextUIController.GetContextUI<HCSpeedUpContextUI>(selected.transform);
				// If the entity has no widget, the frame's update is skipped.
				if (contextUI != null)
				{
					contextUI.SetFill(selected.timedAction.targetTime, selected.timedAction.initTime);
					contextUI.text.text = MergeKingdomUtils.GetFormattedTime(selected.timedAction.targetTime);

                    int hcCost = MergeKingdomUtils.GetTimedCost(selected.timedAction.targetTime,dataProvider.GetHCPerMinuteCost(selected.gameObject.id));
					contextUI.SetCost(hcCost.ToString());
                }
            }
        }
        void SpeedUpAction(Entity timedEntity, int cost)
        {
            // When the balance covers the cost, the remaining time is set to zero and the cost is
            // subtracted as a negative amount. A time chest with a positive unlock cost also logs
            // a skipped unlock.
            if (dataProvider.HasHC(cost))
            {
                if (timedEntity.hasTimedAction)
                {
                    timedEntity.timedAction.targetTime = 0;
                }

                dataProvider.AddHardCurrency((-1) * cost);

                ObjectDataVO obj = dataProvider.GetObject(timedEntity.gameObject.id);
                if (obj.objectType.Equals(GameObjectType.TIME_CHEST) && obj.HCunlockCost > 0)
                {
                    GameTracker.TrackChest("timed_bundle", "unlock_skipped", obj.id, "null");
                }

                EconomyTracker.TrackSpend("gem", "speed_up", cost, timedEntity.gameObject.type.ToString(), timedEntity.gameObject.id, timedEntity.gameObject.level);
            }
            else
            {
                // When the balance falls short, the shop opens at gem packs and a store visit is
                // logged with an unknown value of -1.
                draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);

                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "speed_up", -1);
            }
        }

    }
}

/*
 * Handles dupe entities. Tapping one tracks a "click" event, stores the entity in the UI data
 * context and opens the "dupe_popup" panel. Execute runs every frame: it attaches a speed-up
 * context UI to each dupe entity and refreshes its fill and remaining-time text from the timed
 * action. Initialize subscribes to ObjectFactory's destroy event, so that a destroyed dupe with a
 * positive price is tracked as "expired".
 */
namespace BrataRen.MergeKingdom.Controllers {

	using UnityEngine;
	using BrataRen.Framework.Services;
    using BrataRen.MergeKingdom.UI.Context;
    using BrataRen.MergeKingdom.Data;
    using BrataRen.Framework.GUI;
    using BrataRen.MergeKingdom.Tracker;

    public class DupeController : TapHandler, Entitas.IInitializeSystem, Entitas.IExecuteSystem
    {
        private DraneDex draneDex;
        private ContextUIController contextUiController;
        private DataProvider dataProvider;

        public DupeController(ContextUIController contextUiController)
        {
            this.contextUiController    = contextUiController;
            this.draneDex                = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider                = ServiceLocator.Instance.GetService<DataProvider>();
        }
        public bool TapDown( Vector2 touchPos, Entitas.Entity tapped)
        {
            // Tap down is not handled; all the work happens on tap up.
            return false;
        }
      
        public bool TapUp( Vector2 touchPos, Entitas.Entity tapped ) 
        {
            if(tapped != null && tapped.hasDupe)
            {
                ObjectDataVO objectData = dataProvider.GetObject(tapped.dupe.dupedObjectId);
                // The target time is truncated to an int for tracking, and the item data comes
                // from the duped object's id, not the tapped entity's.
                GameTracker.TrackDupe( "click", (int)tapped.timedAction.targetTime, objectData.objectType.ToString(), objectData.id, objectData.level,  tapped.dupe.dupePrice, tapped.gameObject.uniqueId);

                // The tapped entity is stored under this key before the panel opens, so the
                // selection is already in place when the popup appears.
                UIDataContext.instance.SetValue( "ui.popup.dupe.selected", tapped );
                draneDex.OpenPanelView("dupe_popup");
            }
               
            return false;
        }

        public void Execute()
		{
            Entitas.Entity[] dupeObjects = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.Dupe);

            foreach(Entitas.Entity dupeObject in dupeObjects)
            {
                // The UI is assigned again on every frame for every dupe entity and placed at the
                // entity's transform.
                HCSpeedUpContextUI speedUpContextUI = contextUiController.AssignContextUI<HCSpeedUpContextUI>("dupeTimeContextUI", dupeObject.transform);
                speedUpContextUI.SetFill(dupeObject.timedAction.targetTime, dupeObject.timedAction.initTime);
                speedUpContextUI.text.text = MergeKingdomUtils.GetFormattedTime(dupeObject.timedAction.targetTime);
            }
        }

        public void Initialize()
        {
            ObjectFactory.OnDestroyEntity += TrackEndOffer;
        }

        /// <summary>
        /// Dupes with a price of zero or less are not tracked. Expiry is reported with a time of 0.
        /// </summary>
        private void TrackEndOffer(Entitas.Entity entity)
        {
            if (entity.hasGameObject && entity.hasDupe && entity.dupe.dupePrice > 0)
            {
                ObjectDataVO objectData = dataProvider.GetObject(entity.dupe.dupedObjectId);
                GameTracker.TrackDupe("expire", 0, objectData.objectType.ToString(), objectData.id, objectData.level, entity.dupe.dupePrice, entity.gameObject.uniqueId);
            }
        }
    }
}

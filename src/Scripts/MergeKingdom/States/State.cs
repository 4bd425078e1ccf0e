/*
 * Base class for entity behaviour states run by StateMachine. OnInit is called once for each state
 * instance when the machine registers it. It stores the owner entity, the machine and the shared
 * controllers, fetches DataProvider and ObjectFactory from the service locator, loads the owner's
 * object data and records the concrete class name. Subclasses supply the enter, update and exit
 * hooks. The virtual queries default to selectable, able to trigger skills, non-blocking and not
 * complete.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers;
using Entitas;

namespace BrataRen.MergeKingdom.States {
    public abstract class State {

        protected Entity owner;
        protected StateMachine controller;
        protected ObjectDataVO ownerData;
        protected DataProvider dataProvider;
		protected ObjectFactory objectFactory;
		protected WorldController worldController;
		protected HarvestController harvestController;
		protected ContextUIController contextUIController;

        private string klassName;
        /// <summary>
        /// isComplete starts false. A subclass that sets it makes StateMachine.OnUpdate switch to
        /// the first name in the state list, and it is the only way out of a blocking state.
        /// </summary>
        protected bool isComplete;

        public virtual void OnInit(StateMachine controller, Entity owner, WorldController worldController,
            HarvestController harvestController, ContextUIController contextUIController) {

            this.owner = owner;
            this.controller = controller;
			this.worldController = worldController;
			this.harvestController = harvestController;
			this.contextUIController = contextUIController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

			ownerData = dataProvider.GetObject(owner.gameObject.id);

			// GetName returns the short class name, so a state registered as "Knight.Dragged"
			// reports "Dragged", not its registration key.
			klassName = this.GetType().Name;
        }

		public string GetName() {
			return klassName;
		}

        public abstract void OnEnter();
        public abstract void OnUpdate();
        public abstract void OnExit();

        public virtual bool IsAvailableForSelection() {
            return true;
        }
        public virtual bool CanTriggerSkill() {
            return true;
        }

        public virtual bool IsBlockingState() {
            return false;
        }

        public virtual bool IsComplete() {
            return isComplete;
        }
    }
}

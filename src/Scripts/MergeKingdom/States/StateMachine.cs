/*
 * Finite state machine for one entity. Init stores the entity and the controllers, then registers
 * each name in stateList. Registration resolves a State type first under the root namespace and
 * then under its Common sub-namespace, creates it by reflection, initialises it and stores it
 * under that name. Names that resolve to no type are logged and skipped. SetState exits the
 * current state and enters the named one; it ignores empty or unknown names and does nothing while
 * a blocking state is incomplete. OnUpdate ticks the current state and falls back to the first
 * listed state once it reports completion.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using Entitas;
using BrataRen.Framework.Logger;
using BrataRen.MergeKingdom.Controllers;

namespace BrataRen.MergeKingdom.States {
    public class StateMachine {

        /// <summary>
        /// The trailing dot lets a list entry such as "Knight.Dragged" resolve into a
        /// sub-namespace.
        /// </summary>
        private const string ROOT_STATE_NAMESPACE = "BrataRen.MergeKingdom.States.";

        

        private DataProvider dataProvider;
        private Dictionary<String, State> states = new Dictionary<String, State>();

        private Entity targetEntity;
        private State currState;

		private WorldController worldController;
		private HarvestController harvestController;
		private ContextUIController contextUIController;

        private List<string> stateList;

        public StateMachine() { }

        public State currentState  {
            get { return currState; }
        }

		public void Init(Entity entity, WorldController worldController, HarvestController harvestController, ContextUIController contextUIController, List<string> stateList) {
            targetEntity = entity;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			this.worldController = worldController;
			this.harvestController = harvestController;
			this.contextUIController = contextUIController;
            
            this.stateList = stateList;
			

            RegisterAllEntityStates();
        }

		public string GetCurrStateName() {
			// currState stays null until the first successful SetState, so this throws if called
			// earlier.
			return currState.GetName();
		}

        private void RegisterAllEntityStates() {
            
            foreach (string item in stateList) {
                GGLogger.GetLogWriter("Global").Debug(string.Format("StateMachine: Init'ing state with name: {0}", item));
                RegisterState(item);
            }
        }

        private void RegisterState(string stateName) {
            // A name without an assembly qualifier is looked up only in the calling assembly and
            // mscorlib. "Questing", for example, is not found at the root and resolves to the
            // Common sub-namespace instead.
            Type stateTypeToRegister = Type.GetType(ROOT_STATE_NAMESPACE + stateName) ?? Type.GetType(GetNamespaceForCommonEntity() + "." + stateName);
            if (stateTypeToRegister == null) {
                GGLogger.GetLogWriter("Global").Warning(string.Format("Warning: Couldn't find state module with ID: {0}", stateName));
                return;
            }
            State state = (State)Activator.CreateInstance(stateTypeToRegister);

			state.OnInit(this, targetEntity, worldController, harvestController, contextUIController);
            // Dictionary.Add throws if stateList holds the same name twice.
            states.Add(stateName, state);
        }
				
		public void SetState(string stateName) {
			if (string.IsNullOrEmpty(stateName)) return;

			if (!states.ContainsKey(stateName)) return;

			// An incomplete blocking state keeps every request out, including a request for the
			// same state.
			if (this.currentState != null && currState.IsBlockingState() && !currentState.IsComplete()) {
				return;
			}

			if (currState != null) {
				currState.OnExit();
			}

			currState = states[stateName];
			currState.OnEnter();
		}

        public virtual void OnUpdate() {
            if (currState != null) {
                currState.OnUpdate();

                if (this.currState.IsComplete()) {
                    // If the first listed name failed to register, SetState ignores it and the
                    // completed state remains current. If the completed state is itself first in
                    // the list, it is exited and entered again.
                    SetState(stateList[0]);
				}
            }
        }

        private string GetNamespaceForEntity() {

            ObjectDataVO data = dataProvider.GetObject(targetEntity.gameObject.id);
            string name = Enum.GetName(typeof(GameObjectType), data.objectType);
            name = name.Substring(0, 1) + name.Substring(1).ToLower();
            return ROOT_STATE_NAMESPACE + name;
        }

        private string GetNamespaceForCommonEntity() {
            return ROOT_STATE_NAMESPACE + "Common";
        }
	}
}

/*
 * Every frame, calls OnUpdate on the state machine of each entity that has a State component.
 */
using Entitas;

namespace BrataRen.MergeKingdom.States {
	public class StateMachineController : IExecuteSystem {
		public void Execute() {
			Entity[] entities = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.State)).GetEntities();
            foreach(Entity entity in entities) {
				entity.state.stateMachine.OnUpdate();
			}
		}
    }
}

/*
 * Stores on an Entity a MissionComponent with a string id, a MissionState, a MissionType, a
 * cooldown time, a current goal count and a progress duration, under GameComponentIds.Mission. Add
 * and Replace take all six values in that order and build a new component each time. A change of
 * state alone therefore still passes the other five values from the current component.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.MissionComponent mission { get { return (BrataRen.MergeKingdom.Components.MissionComponent)GetComponent(GameComponentIds.Mission); } }

        public bool hasMission { get { return HasComponent(GameComponentIds.Mission); } }

        public Entity AddMission(string newId, BrataRen.MergeKingdom.Data.MissionState newCurrentState, BrataRen.MergeKingdom.Data.MissionType newMissionType, float newCooldownTime, int newCurrentGoalCount, float newProgressDuration) {
            var component = new BrataRen.MergeKingdom.Components.MissionComponent();
            component.id = newId;
            component.currentState = newCurrentState;
            component.missionType = newMissionType;
            component.cooldownTime = newCooldownTime;
            component.currentGoalCount = newCurrentGoalCount;
            component.progressDuration = newProgressDuration;
            return AddComponent(GameComponentIds.Mission, component);
        }

        /// <summary>
        /// newCooldownTime and newProgressDuration are both float and are separated only by the int
        /// goal count; for example ReplaceMission(id, state, type, 0f, 3, 10f) sets cooldown to 0,
        /// goal count to 3 and progress duration to 10.
        /// </summary>
        public Entity ReplaceMission(string newId, BrataRen.MergeKingdom.Data.MissionState newCurrentState, BrataRen.MergeKingdom.Data.MissionType newMissionType, float newCooldownTime, int newCurrentGoalCount, float newProgressDuration) {
            var component = new BrataRen.MergeKingdom.Components.MissionComponent();
            component.id = newId;
            component.currentState = newCurrentState;
            component.missionType = newMissionType;
            component.cooldownTime = newCooldownTime;
            component.currentGoalCount = newCurrentGoalCount;
            component.progressDuration = newProgressDuration;
            return ReplaceComponent(GameComponentIds.Mission, component);
        }

        public Entity RemoveMission() {
            return RemoveComponent(GameComponentIds.Mission);
        }
    }
}

/*
 * Stores on an Entity a QuestComponent with a QuestState, a current quest id, total and remaining
 * time, an owner Entity, a cooldown time and a list of actor ids as longs, under
 * GameComponentIds.Quest. Add and Replace take all seven values in that order and build a new
 * component on each call. Changing remainingTime alone therefore still passes the other six back
 * in.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.QuestComponent quest { get { return (BrataRen.MergeKingdom.Components.QuestComponent)GetComponent(GameComponentIds.Quest); } }

        public bool hasQuest { get { return HasComponent(GameComponentIds.Quest); } }

        public Entity AddQuest(BrataRen.MergeKingdom.Data.QuestState newQuestState, string newCurrQuestId, float newTotalTime, float newRemainingTime, Entitas.Entity newOwner, float newCoolDownTime, System.Collections.Generic.List<long> newCurrActors) {
            var component = new BrataRen.MergeKingdom.Components.QuestComponent();
            component.questState = newQuestState;
            component.currQuestId = newCurrQuestId;
            component.totalTime = newTotalTime;
            component.remainingTime = newRemainingTime;
            component.owner = newOwner;
            component.coolDownTime = newCoolDownTime;
            // The caller's own list instance is stored, so adding an actor id to it later shows up
            // in the component without a Replace.
            component.currActors = newCurrActors;
            return AddComponent(GameComponentIds.Quest, component);
        }

        public Entity ReplaceQuest(BrataRen.MergeKingdom.Data.QuestState newQuestState, string newCurrQuestId, float newTotalTime, float newRemainingTime, Entitas.Entity newOwner, float newCoolDownTime, System.Collections.Generic.List<long> newCurrActors) {
            var component = new BrataRen.MergeKingdom.Components.QuestComponent();
            component.questState = newQuestState;
            component.currQuestId = newCurrQuestId;
            component.totalTime = newTotalTime;
            component.remainingTime = newRemainingTime;
            // The owner Entity is held by reference, so the quest points at the same entity object
            // the caller passed.
            component.owner = newOwner;
            component.coolDownTime = newCoolDownTime;
            component.currActors = newCurrActors;
            return ReplaceComponent(GameComponentIds.Quest, component);
        }

        public Entity RemoveQuest() {
            return RemoveComponent(GameComponentIds.Quest);
        }
    }
}

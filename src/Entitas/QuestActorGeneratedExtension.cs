/*
 * Links an Entity to another Entity, its currQuestEntity, through a QuestActor component stored
 * under GameComponentIds.QuestActor, with a typed getter, a presence check and add, replace and
 * remove calls.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.QuestActor questActor { get { return (BrataRen.MergeKingdom.Components.QuestActor)GetComponent(GameComponentIds.QuestActor); } }

        public bool hasQuestActor { get { return HasComponent(GameComponentIds.QuestActor); } }

        public Entity AddQuestActor(Entitas.Entity newCurrQuestEntity) {
            var component = new BrataRen.MergeKingdom.Components.QuestActor();
            component.currQuestEntity = newCurrQuestEntity;
            return AddComponent(GameComponentIds.QuestActor, component);
        }

        /// <summary>
        /// Only the reference to the quest entity is kept, and Replace changes which entity it
        /// points at.
        /// </summary>
        public Entity ReplaceQuestActor(Entitas.Entity newCurrQuestEntity) {
            var component = new BrataRen.MergeKingdom.Components.QuestActor();
            component.currQuestEntity = newCurrQuestEntity;
            return ReplaceComponent(GameComponentIds.QuestActor, component);
        }

        public Entity RemoveQuestActor() {
            return RemoveComponent(GameComponentIds.QuestActor);
        }
    }
}

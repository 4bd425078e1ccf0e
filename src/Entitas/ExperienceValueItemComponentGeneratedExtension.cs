/*
 * Gives Entity typed access to an ExperienceValueItemComponent holding one float. The component
 * lives under the GameComponentIds.ExperienceValueItem slot, with a getter that casts the stored
 * component, a presence check, and add, replace and remove calls that all work on that one slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Controllers.ExperienceValueItemComponent experienceValueItem { get { return (BrataRen.MergeKingdom.Controllers.ExperienceValueItemComponent)GetComponent(GameComponentIds.ExperienceValueItem); } }

        public bool hasExperienceValueItem { get { return HasComponent(GameComponentIds.ExperienceValueItem); } }

        public Entity AddExperienceValueItem(float newValue) {
            var component = new BrataRen.MergeKingdom.Controllers.ExperienceValueItemComponent();
            component.value = newValue;
            return AddComponent(GameComponentIds.ExperienceValueItem, component);
        }

        /// <summary>
        /// Builds a new component rather than editing the attached one, so code still holding the
        /// old instance keeps its old value.
        /// </summary>
        public Entity ReplaceExperienceValueItem(float newValue) {
            var component = new BrataRen.MergeKingdom.Controllers.ExperienceValueItemComponent();
            component.value = newValue;
            return ReplaceComponent(GameComponentIds.ExperienceValueItem, component);
        }

        public Entity RemoveExperienceValueItem() {
            return RemoveComponent(GameComponentIds.ExperienceValueItem);
        }
    }
}

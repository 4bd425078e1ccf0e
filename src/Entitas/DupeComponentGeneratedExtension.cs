/*
 * Gives Entity typed access to the Dupe component, keyed by GameComponentIds.Dupe, which stores a
 * duped object id and an integer price. Add and Replace fill a new component from their arguments
 * before passing it to the base Entity calls.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.DupeComponent dupe { get { return (BrataRen.MergeKingdom.Components.DupeComponent)GetComponent(GameComponentIds.Dupe); } }

        public bool hasDupe { get { return HasComponent(GameComponentIds.Dupe); } }

        public Entity AddDupe(string newDupedObjectId, int newDupePrice) {
            var component = new BrataRen.MergeKingdom.Components.DupeComponent();
            component.dupedObjectId = newDupedObjectId;
            component.dupePrice = newDupePrice;
            return AddComponent(GameComponentIds.Dupe, component);
        }

        /// <summary>
        /// Replacing creates a new component rather than changing the existing one in place, so the
        /// earlier instance is not modified by this call.
        /// </summary>
        public Entity ReplaceDupe(string newDupedObjectId, int newDupePrice) {
            var component = new BrataRen.MergeKingdom.Components.DupeComponent();
            component.dupedObjectId = newDupedObjectId;
            component.dupePrice = newDupePrice;
            return ReplaceComponent(GameComponentIds.Dupe, component);
        }

        public Entity RemoveDupe() {
            return RemoveComponent(GameComponentIds.Dupe);
        }
    }
}

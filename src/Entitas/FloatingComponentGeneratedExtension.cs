namespace Entitas {

    public partial class Entity {

        /// <summary>
        /// The cast assumes the slot holds a FloatingComponent, so check hasFloating first when
        /// presence is not known.
        /// </summary>
        public BrataRen.MergeKingdom.Components.FloatingComponent floating { get { return (BrataRen.MergeKingdom.Components.FloatingComponent)GetComponent(GameComponentIds.Floating); } }

        public bool hasFloating { get { return HasComponent(GameComponentIds.Floating); } }

        public Entity AddFloating(float newMoveSpeed, float newLifeTime, bool newCanTap) {
            var component = new BrataRen.MergeKingdom.Components.FloatingComponent();
            component.moveSpeed = newMoveSpeed;
            component.lifeTime = newLifeTime;
            component.canTap = newCanTap;
            return AddComponent(GameComponentIds.Floating, component);
        }

        public Entity ReplaceFloating(float newMoveSpeed, float newLifeTime, bool newCanTap) {
            var component = new BrataRen.MergeKingdom.Components.FloatingComponent();
            component.moveSpeed = newMoveSpeed;
            component.lifeTime = newLifeTime;
            component.canTap = newCanTap;
            return ReplaceComponent(GameComponentIds.Floating, component);
        }

        public Entity RemoveFloating() {
            return RemoveComponent(GameComponentIds.Floating);
        }
    }
}

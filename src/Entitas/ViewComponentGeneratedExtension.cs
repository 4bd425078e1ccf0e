/*
 * Links an Entity to its Unity GameObject and sprite renderers through the View component, with a
 * getter, a presence check and add, replace and remove wrappers.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.ViewComponent view { get { return (BrataRen.MergeKingdom.Components.ViewComponent)GetComponent(GameComponentIds.View); } }

        public bool hasView { get { return HasComponent(GameComponentIds.View); } }

        public Entity AddView(UnityEngine.GameObject newView, System.Collections.Generic.List<UnityEngine.SpriteRenderer> newRenderers) {
            var component = new BrataRen.MergeKingdom.Components.ViewComponent();
            component.view = newView;
            component.renderers = newRenderers;
            return AddComponent(GameComponentIds.View, component);
        }

        /// <summary>
        /// Stores the GameObject and the renderer list by reference. Replacing or removing the
        /// component here does not destroy the previous GameObject.
        /// </summary>
        public Entity ReplaceView(UnityEngine.GameObject newView, System.Collections.Generic.List<UnityEngine.SpriteRenderer> newRenderers) {
            var component = new BrataRen.MergeKingdom.Components.ViewComponent();
            component.view = newView;
            component.renderers = newRenderers;
            return ReplaceComponent(GameComponentIds.View, component);
        }

        public Entity RemoveView() {
            return RemoveComponent(GameComponentIds.View);
        }
    }
}

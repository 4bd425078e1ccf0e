/*
 * Links an Entity to a grid Cell through a GridComponent stored under GameComponentIds.Grid, with
 * a typed getter, a presence check and add, replace and remove calls for that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.GridComponent grid { get { return (BrataRen.MergeKingdom.Components.GridComponent)GetComponent(GameComponentIds.Grid); } }

        public bool hasGrid { get { return HasComponent(GameComponentIds.Grid); } }

        public Entity AddGrid(BrataRen.MergeKingdom.Controllers.Grid.Cell newCell) {
            var component = new BrataRen.MergeKingdom.Components.GridComponent();
            component.cell = newCell;
            return AddComponent(GameComponentIds.Grid, component);
        }

        /// <summary>
        /// Pointing the entity at another Cell goes through Replace, which attaches a new component
        /// holding the new Cell.
        /// </summary>
        public Entity ReplaceGrid(BrataRen.MergeKingdom.Controllers.Grid.Cell newCell) {
            var component = new BrataRen.MergeKingdom.Components.GridComponent();
            component.cell = newCell;
            return ReplaceComponent(GameComponentIds.Grid, component);
        }

        public Entity RemoveGrid() {
            return RemoveComponent(GameComponentIds.Grid);
        }
    }
}

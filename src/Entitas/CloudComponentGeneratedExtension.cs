/*
 * Gives Entity typed access to the Cloud component, which holds a castle level, a grid position, a
 * visibility flag and the covered cell. Every call is keyed by GameComponentIds.Cloud. Add and
 * Replace construct a new component from their arguments and pass it to the base Entity methods.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.CloudComponent cloud { get { return (BrataRen.MergeKingdom.Components.CloudComponent)GetComponent(GameComponentIds.Cloud); } }

        public bool hasCloud { get { return HasComponent(GameComponentIds.Cloud); } }

        public Entity AddCloud(int newCastleLevel, int newRow, int newCol, bool newIsVisible, BrataRen.MergeKingdom.Controllers.Grid.Cell newCoveredCell) {
            var component = new BrataRen.MergeKingdom.Components.CloudComponent();
            component.castleLevel = newCastleLevel;
            component.row = newRow;
            component.col = newCol;
            component.isVisible = newIsVisible;
            // Holds a reference to the Cell object, so the component and the grid share that cell.
            component.coveredCell = newCoveredCell;
            return AddComponent(GameComponentIds.Cloud, component);
        }

        /// <summary>
        /// A new component is created on each replace; the earlier instance is not modified by this
        /// call.
        /// </summary>
        public Entity ReplaceCloud(int newCastleLevel, int newRow, int newCol, bool newIsVisible, BrataRen.MergeKingdom.Controllers.Grid.Cell newCoveredCell) {
            var component = new BrataRen.MergeKingdom.Components.CloudComponent();
            component.castleLevel = newCastleLevel;
            component.row = newRow;
            component.col = newCol;
            component.isVisible = newIsVisible;
            component.coveredCell = newCoveredCell;
            return ReplaceComponent(GameComponentIds.Cloud, component);
        }

        public Entity RemoveCloud() {
            return RemoveComponent(GameComponentIds.Cloud);
        }
    }
}

/*
 * Checks world grid placement, lookup, removal and context UI against a freshly started game. Each
 * test calls BuildFirstLevel to start a game with a new save directory, then reads the factory and
 * data provider from the service locator and pulls controllers out of their owners by field name.
 * Entities are then created and placed through Place. The fields are shared state, so
 * BuildFirstLevel must run before Place or any assertion in a test.
 */
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.UI.Context;
using Entitas;
using Xunit;

namespace MergeKingdom.Tests
{
    public class WorldTests
    {
        private DataProvider dataProvider;
        private ObjectFactory objectFactory;
        private GridController gridController;
        private WorldController worldController;
        private ContextUIController contextUIController;

        /// <summary>
        /// Fills every field the tests use. The controller lookups pass field names as strings, so
        /// they depend on those names matching the owning classes.
        /// </summary>
        private void BuildFirstLevel()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            ServiceLocator services = ServiceLocator.Instance;
            objectFactory = services.GetService<ObjectFactory>();
            dataProvider = services.GetService<DataProvider>();
            worldController = GameRun.Field<WorldController>(host.startObject.GetComponent<MergeKingdomMain>(), "worldController");
            gridController = GameRun.Field<GridController>(worldController, "gridController");
            contextUIController = GameRun.Field<ContextUIController>(objectFactory, "contextUIController");
        }

        /// <summary>
        /// Asserting the placement result here makes a refused placement fail the test at once,
        /// rather than handing back an entity that sits in no cell.
        /// </summary>
        private Entity Place(string id, Cell cell)
        {
            Entity entity = objectFactory.CreateGridEntity(dataProvider.GetObject(id));
            Assert.True(worldController.SetEntityPosition(entity, cell.row, cell.column));
            return entity;
        }

        [Fact]
        public void EntityPlacedAtACellIsFoundThereAndByItsUniqueId()
        {
            BuildFirstLevel();
            // Tests start from the closest healed cell to (0, 0) so the target cell is usable for
            // placement.
            Cell cell = worldController.GetClosestHealedCell(0, 0);

            Entity tree = Place("pine_tree_1", cell);

            Assert.Same(tree, worldController.GetEntityAt(cell.row, cell.column));
            Assert.Same(tree, worldController.GetGridEntityByUniqueIdFast(tree.gameObject.uniqueId));
            Assert.Same(tree, worldController.GetEntityByUniqueId(tree.gameObject.uniqueId));
            // Converting the cell to its world position and back must yield the very same Cell
            // instance, not just an equal one.
            Assert.Same(cell, worldController.GetCell(worldController.GetWorldPosOfCell(cell)));
        }

        [Fact]
        public void RemovingAnEntityFreesItsCell()
        {
            BuildFirstLevel();
            Cell cell = worldController.GetClosestHealedCell(0, 0);
            Entity tree = Place("pine_tree_1", cell);

            worldController.RemoveEntity(tree);

            Assert.True(cell.IsEmpty());
            Assert.Null(worldController.GetEntityAt(cell.row, cell.column));
            // Once the tree is removed, the freed cell counts as empty and is its own closest
            // empty cell.
            Assert.Same(cell, worldController.GetClosestEmptyCell(cell.row, cell.column));
        }

        [Fact]
        public void ClosestEmptyCellSkipsOccupiedCells()
        {
            BuildFirstLevel();
            Cell cell = worldController.GetClosestHealedCell(0, 0);
            Place("pine_tree_1", cell);

            Cell closest = worldController.GetClosestEmptyCell(cell);

            Assert.NotSame(cell, closest);
            Assert.True(closest.IsEmpty());
            Assert.False(closest.IsDead());
            // Manhattan distance 1 means the result must be a direct neighbour. For example, if
            // (3, 4) is occupied, (3, 5) or (2, 4) would pass.
            Assert.Equal(1, System.Math.Abs(closest.row - cell.row) + System.Math.Abs(closest.column - cell.column));
        }

        [Fact]
        public void EntityCannotBePlacedOnAnOccupiedFootprint()
        {
            BuildFirstLevel();
            Cell cell = worldController.GetClosestHealedCell(0, 0);
            Entity first = Place("pine_tree_1", cell);
            Entity second = objectFactory.CreateGridEntity(dataProvider.GetObject("pine_tree_2"));

            Assert.True(worldController.IsFootprintOccupied(cell, second));
            // Without a replacement argument the occupied footprint refuses the second tree, and
            // the first stays the occupant.
            Assert.False(worldController.SetEntityPosition(second, cell.row, cell.column));
            Assert.Same(first, cell.GetOccupant());
            // Passing the first tree as the fourth argument lets the second tree take the cell in
            // its place.
            Assert.True(worldController.SetEntityPosition(second, cell.row, cell.column, first));
            Assert.Same(second, cell.GetOccupant());
        }

        [Fact]
        public void ContextUIAssignedOverAnEntityIsFoundUntilDisabled()
        {
            BuildFirstLevel();
            Entity tree = Place("pine_tree_1", worldController.GetClosestHealedCell(0, 0));

            FillBarContextUI fillBar = contextUIController.AssignContextUI<FillBarContextUI>("deadLandHp", tree.transform);
            // 5 of 20 gives a fill amount of 0.25, which is checked to three decimal places.
            fillBar.SetFill(5f, 20f);

            Assert.Same(fillBar, contextUIController.GetContextUI<FillBarContextUI>(tree.transform));
            Assert.Equal(0.25f, fillBar.fillBar.fillAmount, 3);
            // Disabling both hides the UI object and removes its association with the transform.
            // Assigning again under the same key then returns the same instance rather than a new
            // one.
            contextUIController.DisableContextUI(tree.transform);
            Assert.Null(contextUIController.GetContextUI<FillBarContextUI>(tree.transform));
            Assert.False(fillBar.gameObject.activeSelf);
            Assert.Same(fillBar, contextUIController.AssignContextUI<FillBarContextUI>("deadLandHp", tree.transform));
        }
    }
}

/*
 * Answers path requests between grid cells. Initialize must run before GetPath, since it builds
 * the walkability map; each GetPath wraps the current map in a new RectangleGrid and runs A* with
 * a Manhattan heuristic.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Common;
using Entitas;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Pathfinding {
    public class PathFinderController : IInitializeSystem {
        GridController gridController;
        PathfindingMapController mapController;

        public PathFinderController(GridController gridController) {
            this.gridController = gridController;
        }

        public IntVector2[] GetPath(IntVector2 from, IntVector2 to) {
            RectangleGrid map = new RectangleGrid(mapController.PathMap);
            AStarSearch aStar = new AStarSearch(map, GetManhattanDistance);
            return aStar.Search(from, to);
        }

        /// <summary>
        /// For example, (1,2) to (4,0) gives 3 + 2 = 5.
        /// </summary>
        public static int GetManhattanDistance(IntVector2 a, IntVector2 b) {
            return Mathf.Abs(b.x - a.x) + Mathf.Abs(b.y - a.y);
        }

        #region IInitializeSystem

        public void Initialize() {
            mapController = new PathfindingMapController(gridController);
        }

        #endregion
    }
}

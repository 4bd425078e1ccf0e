/*
 * Builds a square walkability map from the grid, with a side of the next power of two above the
 * larger grid dimension. Cells outside the grid stay false, and UpdateMap marks a cell walkable
 * when it is neither void nor dead.
 */
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Common;
using UnityEngine;

namespace BrataRen.MergeKingdom.Pathfinding {
    public class PathfindingMapController {
        GridController gridController;

        #region Path map
        bool[][] pathMap = new bool[1][];
        public bool[][] PathMap {
            get { return pathMap; }
            private set { pathMap = value; }
        }
        #endregion

        public PathfindingMapController(GridController gridController) {
            pathMap = new bool[1][] { new bool[1] };
            this.gridController = gridController;
            // For example, 5 rows and 8 columns give a max of 8 and a side of 16.
            int size = getNextPowerOf2(Mathf.Max(gridController.rows, gridController.columns));
            pathMap = RequestResize(pathMap, new IntVector2(size, size));

            UpdateMap(gridController);
        }

        /// <summary>
        /// Writes only the rows by columns area and never resizes, so padding keeps its false
        /// value.
        /// </summary>
        public void UpdateMap(GridController gridController) {
            for (int i = 0; i < gridController.rows; i++) {
                for (int j = 0; j < gridController.columns; j++) {
                    var cell = gridController.GetCell(i, j);
                    //Flip map so y axis is x and vice versa for the pathfinding map.
                    pathMap[j][i] = !cell.IsVoidCell() && !cell.IsDead();
                }
            }
        }

        /// <summary>
        /// pos.y sets the row count and pos.x the row length; overlapping cells are copied and new
        /// ones stay false.
        /// </summary>
        bool[][] RequestResize(bool[][] oldMap, IntVector2 pos) {
            bool[][] newMap = new bool[pos.y][];
            for (int i = 0; i < newMap.Length; i++) {
                newMap[i] = new bool[pos.x];
                for (int j = 0; j < newMap[i].Length; j++) {
                    if (i < oldMap.Length && j < oldMap[i].Length) {
                        newMap[i][j] = oldMap[i][j];
                    }
                }
            }
            return newMap;
        }

        /// <summary>
        /// Doubles until power exceeds val, so exact powers double too: 8 gives 16, and 0 or a
        /// negative value gives 1.
        /// </summary>
        int getNextPowerOf2(int val) {
            int power = 1;
            while (val >= power) {
                power *= 2;
            }
            return power;
        }
    }
}

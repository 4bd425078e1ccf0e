/*
 * Game component holding a cloud's castle level, grid row and column, visibility, and the Cell it
 * covers.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class CloudComponent : IComponent
    {
        public int castleLevel;
        public int row;
        public int col;
        public bool isVisible;
        public BrataRen.MergeKingdom.Controllers.Grid.Cell coveredCell;
    }
}

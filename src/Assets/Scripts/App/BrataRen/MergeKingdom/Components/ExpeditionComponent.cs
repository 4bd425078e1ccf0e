/*
 * Game components for expedition data and path finding: the first namespace holds an item type
 * string and a float experience value. PathFinderComponent stores a target grid Cell and a target
 * world position.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Controllers
{
    [Game]
    public class ExpeditionItemComponent : IComponent
    {
        public string itemType;
    }
    [Game]
    public class ExperienceValueItemComponent : IComponent
    {
        public float value;
    }
}

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class PathFinderComponent : IComponent
    {
        public Controllers.Grid.Cell targetCell;
        public Vector3 targetPos;
    }
}

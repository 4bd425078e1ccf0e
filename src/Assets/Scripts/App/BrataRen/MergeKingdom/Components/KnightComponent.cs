/*
 * Game component for a knight; GetAllHeroInCamp uses hutUniqueId to find the knight's hut on the
 * grid.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class KnightComponent : IComponent
    {        
        public string homeObjectId;
        public long hutUniqueId;
        public Entity target;
        public float moveSpeed;
    }
}

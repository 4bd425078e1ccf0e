/*
 * Game component holding a floating object's move speed, lifetime and whether it can be tapped.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class FloatingComponent : IComponent
    {
        public float moveSpeed;
        public float lifeTime;
        public bool canTap;
    }
}

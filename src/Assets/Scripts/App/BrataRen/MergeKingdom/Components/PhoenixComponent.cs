/*
 * Game component for a phoenix: its move speed, healing power and leftover power, and the Cell
 * being healed.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class PhoenixComponent : IComponent
    {
        public float moveSpeed;
        public float healingPower;
        public float leftoverHealingPower;
        public BrataRen.MergeKingdom.Controllers.Grid.Cell healingCell;
    }
}

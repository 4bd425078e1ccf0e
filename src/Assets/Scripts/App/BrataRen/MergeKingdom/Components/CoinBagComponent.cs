/*
 * Game component storing how much a coin bag holds, as a double.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class CoinBagComponent : IComponent
    {
        public double heldAmount;
    }
}

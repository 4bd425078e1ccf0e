/*
 * Game component holding a reference to the entity's battle HeroController.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class HeroControllerComponent : IComponent
    {
        public BrataRen.MergeKingdom.Battle.HeroController heroController;
    }
}

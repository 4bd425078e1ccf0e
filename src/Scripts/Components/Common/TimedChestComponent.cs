/*
 * Marker component with no fields; its presence on an entity is the whole signal.
 */
using UnityEngine;
using Entitas;

namespace Game.Scripts.Components
{	
    [Game]
    public class TimedChestComponent : IComponent
    {
    }
}

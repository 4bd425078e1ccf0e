/*
 * Game component storing an entity's world position as a Vector3.
 */
using UnityEngine;
using Entitas;

namespace Game.Scripts.Components
{
	[Game]
	public class PositionComponent : IComponent
	{		
		public Vector3 position;
	}
}

/*
 * Game component holding the StateMachine that drives the entity.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.States;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class StateComponent : IComponent
	{		
		public StateMachine stateMachine;
	}
}

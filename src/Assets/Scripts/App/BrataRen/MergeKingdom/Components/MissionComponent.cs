/*
 * Game component holding a mission's id, state, type, cooldown, goal progress count and progress
 * duration.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class MissionComponent : IComponent
	{		
		public string id;
		public MissionState currentState;
		public MissionType missionType;
		public float cooldownTime;
		public int currentGoalCount;
		public float progressDuration;
	}
}

/*
 * Game component holding an enabled flag, target and initial times, and a loop count.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class TimedActionComponent : IComponent
	{		
		public bool enabled;
		public float targetTime;
		public float initTime;
		public int loops;
	}
}

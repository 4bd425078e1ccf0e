/*
 * Game component holding an array of action strings and an index into it.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class TapSequenceActionComponent : IComponent
	{
		public string[] actions;
		public int index;
	}
}

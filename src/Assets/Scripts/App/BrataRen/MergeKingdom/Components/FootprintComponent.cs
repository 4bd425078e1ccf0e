/*
 * Game component pairing an entity's FootprintDataVO with another entity stored in currOverride.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class FootprintComponent : IComponent
	{		
		public FootprintDataVO footprint;
		public Entity currOverride;
	}
}

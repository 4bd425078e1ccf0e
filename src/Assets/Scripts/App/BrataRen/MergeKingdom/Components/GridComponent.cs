/*
 * Game component linking an entity to the grid Cell it occupies.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class GridComponent : IComponent
	{		
		public Cell cell;
	}
}

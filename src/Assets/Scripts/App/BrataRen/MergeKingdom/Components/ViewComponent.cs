/*
 * Game component linking an entity to its Unity GameObject and that object's SpriteRenderers.
 */
using UnityEngine;
using System.Collections.Generic;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class ViewComponent : IComponent
	{		
		public GameObject view;
        public List<SpriteRenderer> renderers;
	}
}

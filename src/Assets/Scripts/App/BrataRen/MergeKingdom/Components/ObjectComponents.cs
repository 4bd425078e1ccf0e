/*
 * Core game components: GameObjectComponent carries an object's id, unique id, level, type and
 * merge, drag and save flags. ObjectContainerComponent counts how many objects of one id a
 * container holds against its capacity.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace BrataRen.MergeKingdom.Components
{	
	
	// game object data
	[Game]
	public class GameObjectComponent : IComponent
	{
		public string id;
		public bool isMergeable;
		public bool canDrag;
		public long uniqueId;
		public int level;
		public GameObjectType type;
		public bool excludeFromSave;
	}

	// a generic component to represent any object containers
	[Game]	
    public class ObjectContainerComponent : IComponent
	{
	    public string containedObjectId;
	    public int maxSize;
	    public int currObjectCount;

	    public bool IsFull()
	    {
	        // Uses >=, so a maxSize of 0 reports full at once, and a count above capacity still
	        // counts as full.
	        return currObjectCount >= maxSize;
	    }
	}
}

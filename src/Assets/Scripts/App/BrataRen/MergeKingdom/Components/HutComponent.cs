/*
 * Keeps a duplicate-free list of harvester entities assigned to a hut, plus a work action cap
 * increase and a harvester id string. Unlike HarvestableComponent it never prunes entries on its
 * own, so entries remain until Remove or EmptyHarvesters is called.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class HutComponent : IComponent
	{
		public int workActionCapIncrease;
        public string harvestersId;
        List<Entity> harvesters = new List<Entity>();

        public void Assign(Entity harvester)
        {
            if (!harvesters.Contains(harvester))
                harvesters.Add(harvester);
        }

        public void Remove(Entity harvester)
        {
            if (harvesters.Contains(harvester))
                harvesters.Remove(harvester);
        }

        public int HarvestersCount()
        {
            return harvesters.Count;
        }

        public List<Entity> GetAssignedHarvesters()
        {
            // Returns the live internal list, not a copy.
            return harvesters;
        }

        public Entity GetEntity(int index)
        {
            return harvesters[index];
        }

        public void EmptyHarvesters()
        {
            harvesters.Clear();
        }
    }
}

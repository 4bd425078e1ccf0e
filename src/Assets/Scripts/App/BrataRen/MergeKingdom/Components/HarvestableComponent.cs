/*
 * Tracks the harvester entities working on one harvestable and keeps that list consistent with
 * each harvester's own target. Most accessors first prune any entry whose harvester component no
 * longer points back at this exact component, so stale workers drop out without explicit removal.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class HarvestableComponent : IComponent
    {
        public float harvestTime;
        /// <summary>
        /// Assign does not check this cap; the list can grow past it.
        /// </summary>
        public int maxWorkingHarvester;
        public int harvestCharges;
        List<Entity> workingHarvesters = new List<Entity>();

         /// <summary>
         /// Example: with three valid workers and ignore being one of them, the result is 2.
         /// </summary>
         public int HarvesterCount(Entity ignore = null)
         {
            RemoveInvalidWorkers();
            int count = 0;
            for (int i = 0; i < workingHarvesters.Count; i++)
            {
                if (workingHarvesters[i] != ignore)
                    count++;
            }
             return count;
         }

         public void Assign(Entity harvester)
         {
            RemoveInvalidWorkers();
            if (!workingHarvesters.Contains(harvester))
                workingHarvesters.Add(harvester);
         }

         public void Remove(Entity harvester)
         {
            RemoveInvalidWorkers();
            if (workingHarvesters.Contains(harvester))
                workingHarvesters.Remove(harvester);
         }

         public List<Entity> GetWorkingHarvesters()
         {
             RemoveInvalidWorkers();
             // Returns the internal list itself, so changes made by the caller alter the tracked
             // workers.
             return workingHarvesters;
         }

         /// <summary>
         /// Indexes the current list without pruning, so entries may be stale and the index must be
         /// below the list's count.
         /// </summary>
         public Entity GetEntity(int index)
         {
            return workingHarvesters[index];
         }

         /// <summary>
         /// Drops null entries, entities without a harvester component, and harvesters whose target
         /// is null, has no harvestable, or holds a different HarvestableComponent instance. Equals
         /// is not overridden here, so it compares references. The loop runs backward so RemoveAt
         /// keeps unvisited indices valid.
         /// </summary>
         private void RemoveInvalidWorkers()
         {
             for (int i = workingHarvesters.Count - 1; i >= 0; i--)
             {                
                 if (workingHarvesters[i] == null || !workingHarvesters[i].hasHarvester || workingHarvesters[i].harvester.target == null || !workingHarvesters[i].harvester.target.hasHarvestable || !workingHarvesters[i].harvester.target.harvestable.Equals(this))
                     workingHarvesters.RemoveAt(i);
             }
         }

         /// <summary>
         /// Returns the first listed worker other than ignore, without pruning first, or null when
         /// there is none.
         /// </summary>
         public Entity GetRandomEntity(Entity ignore = null)
         {
             for (int i = 0; i < workingHarvesters.Count; i++)
             {	 
                 if (workingHarvesters[i] != ignore)
					return workingHarvesters[i];
             }
             return null;
         }
		
		public void Reset()
		{
			RemoveInvalidWorkers();
			workingHarvesters.Clear();
		}
    }

}

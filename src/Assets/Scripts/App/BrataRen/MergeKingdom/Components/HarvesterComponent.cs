/*
 * Game component for a harvester: its home object and hut ids, its target entity, and speed and
 * timing values. HarvestableComponent keeps counting a harvester only while this target holds that
 * same harvestable.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class HarvesterComponent : IComponent
    {
        public string homeObjectId;
        public long hutUniqueId;
        public Entity target;
        public float idleTime;
        public float moveSpeed;
        public float harvestSpeed;
        public float harvestRemainingTime;
    }
}

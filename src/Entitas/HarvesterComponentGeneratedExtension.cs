/*
 * Attaches to an Entity a HarvesterComponent that ties it to a home object id and a long
 * hutUniqueId, points it at a target Entity, and carries idle time, move speed, harvest speed and
 * remaining harvest time, all under GameComponentIds.Harvester. Add and Replace both rebuild the
 * whole component from seven arguments. An update of one timer therefore still passes every other
 * field through.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HarvesterComponent harvester { get { return (BrataRen.MergeKingdom.Components.HarvesterComponent)GetComponent(GameComponentIds.Harvester); } }

        public bool hasHarvester { get { return HasComponent(GameComponentIds.Harvester); } }

        public Entity AddHarvester(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newIdleTime, float newMoveSpeed, float newHarvestSpeed, float newHarvestRemainingTime) {
            var component = new BrataRen.MergeKingdom.Components.HarvesterComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            component.target = newTarget;
            component.idleTime = newIdleTime;
            component.moveSpeed = newMoveSpeed;
            component.harvestSpeed = newHarvestSpeed;
            component.harvestRemainingTime = newHarvestRemainingTime;
            return AddComponent(GameComponentIds.Harvester, component);
        }

        /// <summary>
        /// newTarget is stored by reference, and the four trailing floats share one type, so their
        /// order (idle time, move speed, harvest speed, remaining time) is the only guard against a
        /// swapped value.
        /// </summary>
        public Entity ReplaceHarvester(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newIdleTime, float newMoveSpeed, float newHarvestSpeed, float newHarvestRemainingTime) {
            var component = new BrataRen.MergeKingdom.Components.HarvesterComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            component.target = newTarget;
            component.idleTime = newIdleTime;
            component.moveSpeed = newMoveSpeed;
            component.harvestSpeed = newHarvestSpeed;
            component.harvestRemainingTime = newHarvestRemainingTime;
            return ReplaceComponent(GameComponentIds.Harvester, component);
        }

        public Entity RemoveHarvester() {
            return RemoveComponent(GameComponentIds.Harvester);
        }
    }
}

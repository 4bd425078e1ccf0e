/*
 * Adds typed accessors for the region member component to Entity, keyed by
 * GameComponentIds.RegionMember. Add and replace each build a fresh component from eight values,
 * hand it to the base add or replace call and return the entity.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.RegionMemberComponent regionMember { get { return (BrataRen.MergeKingdom.Components.RegionMemberComponent)GetComponent(GameComponentIds.RegionMember); } }

        public bool hasRegionMember { get { return HasComponent(GameComponentIds.RegionMember); } }

        /// <summary>
        /// The fields are set from the arguments in the order id, name, online, trophiesReward,
        /// protectionTime, isOwner, slot, leaderboardRank. Several arguments share a type, so
        /// swapped arguments still compile.
        /// </summary>
        public Entity AddRegionMember(string newId, string newName, bool newOnline, int newTrophiesReward, float newProtectionTime, bool newIsOwner, int newSlot, int newLeaderboardRank) {
            var component = new BrataRen.MergeKingdom.Components.RegionMemberComponent();
            component.id = newId;
            component.name = newName;
            component.online = newOnline;
            component.trophiesReward = newTrophiesReward;
            component.protectionTime = newProtectionTime;
            component.isOwner = newIsOwner;
            component.slot = newSlot;
            component.leaderboardRank = newLeaderboardRank;
            return AddComponent(GameComponentIds.RegionMember, component);
        }

        /// <summary>
        /// Replaces the stored component with a new object, so code holding the previous component
        /// keeps the old values.
        /// </summary>
        public Entity ReplaceRegionMember(string newId, string newName, bool newOnline, int newTrophiesReward, float newProtectionTime, bool newIsOwner, int newSlot, int newLeaderboardRank) {
            var component = new BrataRen.MergeKingdom.Components.RegionMemberComponent();
            component.id = newId;
            component.name = newName;
            component.online = newOnline;
            component.trophiesReward = newTrophiesReward;
            component.protectionTime = newProtectionTime;
            component.isOwner = newIsOwner;
            component.slot = newSlot;
            component.leaderboardRank = newLeaderboardRank;
            return ReplaceComponent(GameComponentIds.RegionMember, component);
        }

        public Entity RemoveRegionMember() {
            return RemoveComponent(GameComponentIds.RegionMember);
        }
    }
}

// Stand-in for Entitas' Pool and PoolMetaData: creates and destroys entities and keeps one group per
// matcher, updated whenever an entity gains, replaces or loses a component of the matcher.
using System;
using System.Collections.Generic;

namespace Entitas
{
    public class Pool
    {
        private readonly int totalComponents;
        private readonly PoolMetaData metaData;
        private readonly HashSet<Entity> entities = new HashSet<Entity>();
        private readonly Dictionary<IMatcher, Group> groups = new Dictionary<IMatcher, Group>();
        private readonly List<Group>[] groupsForIndex;
        private int creationIndex;

        public Pool(int totalComponents, int startCreationIndex, PoolMetaData metaData)
        {
            this.totalComponents = totalComponents;
            creationIndex = startCreationIndex;
            this.metaData = metaData;
            groupsForIndex = new List<Group>[totalComponents];
        }

        public Entity CreateEntity()
        {
            // Entitas reuses destroyed entities and retains each one it creates, releasing it on
            // DestroyEntity. This stub always builds a new entity and never retains it, so
            // retainCount starts at 0.
            var entity = new Entity(this, totalComponents, creationIndex++);
            entities.Add(entity);
            return entity;
        }

        public void DestroyEntity(Entity entity)
        {
            if (!entities.Remove(entity))
            {
                throw new EntitasException("'" + metaData.poolName + "' pool could not destroy " + entity + "!", "Did you call pool.DestroyEntity() on a wrong pool?");
            }
            entity.Destroy();
        }

        public bool HasEntity(Entity entity)
        {
            return entities.Contains(entity);
        }

        public Entity[] GetEntities(IMatcher matcher)
        {
            return GetGroup(matcher).GetEntities();
        }

        public Group GetGroup(IMatcher matcher)
        {
            Group group;
            if (!groups.TryGetValue(matcher, out group))
            {
                group = new Group(matcher);
                foreach (Entity entity in entities)
                {
                    group.HandleEntity(entity);
                }
                groups.Add(matcher, group);
                foreach (int index in matcher.indices)
                {
                    if (groupsForIndex[index] == null)
                    {
                        groupsForIndex[index] = new List<Group>();
                    }
                    groupsForIndex[index].Add(group);
                }
            }
            return group;
        }

        internal void OnComponentChanged(Entity entity, int index)
        {
            List<Group> groupsOfIndex = groupsForIndex[index];
            if (groupsOfIndex == null)
            {
                return;
            }
            foreach (Group group in groupsOfIndex)
            {
                group.HandleEntity(entity);
            }
        }

        internal string ComponentName(int index)
        {
            string[] names = metaData.componentNames;
            return names != null && index < names.Length ? names[index] : index.ToString();
        }
    }

    public class PoolMetaData
    {
        public readonly string poolName;
        public readonly string[] componentNames;
        public readonly Type[] componentTypes;

        public PoolMetaData(string poolName, string[] componentNames, Type[] componentTypes)
        {
            this.poolName = poolName;
            this.componentNames = componentNames;
            this.componentTypes = componentTypes;
        }
    }
}

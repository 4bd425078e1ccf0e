// Stand-in for Entitas' Group: the entities of a pool that match one matcher, in creation order.
using System.Collections.Generic;
using System.Linq;

namespace Entitas
{
    public class Group
    {
        private readonly IMatcher matcher;
        private readonly HashSet<Entity> entities = new HashSet<Entity>();
        private Entity[] entitiesCache;

        public int count { get { return entities.Count; } }

        internal Group(IMatcher matcher)
        {
            this.matcher = matcher;
        }

        /// <summary>
        /// Entitas groups raise added, removed and updated events for these changes; this stub
        /// raises none.
        /// </summary>
        internal void HandleEntity(Entity entity)
        {
            bool changed = matcher.Matches(entity) ? entities.Add(entity) : entities.Remove(entity);
            if (changed)
            {
                entitiesCache = null;
            }
        }

        public Entity[] GetEntities()
        {
            if (entitiesCache == null)
            {
                entitiesCache = entities.OrderBy(e => e.creationIndex).ToArray();
            }
            return entitiesCache;
        }

        public override string ToString()
        {
            return "Group(" + matcher + ")";
        }
    }
}

// Stand-in for Entitas' Entity: components held by index, retain/release by owner; each change of
// a component is reported to the entity's pool, which updates its groups.
using System.Collections.Generic;

namespace Entitas
{
    public partial class Entity
    {
        private readonly Pool pool;
        private readonly IComponent[] components;
        private readonly HashSet<object> owners = new HashSet<object>();
        private bool isEnabled = true;

        public int creationIndex { get; private set; }
        public int retainCount { get { return owners.Count; } }

        internal Entity(Pool pool, int totalComponents, int creationIndex)
        {
            this.pool = pool;
            components = new IComponent[totalComponents];
            this.creationIndex = creationIndex;
        }

        public Entity AddComponent(int index, IComponent component)
        {
            if (!isEnabled)
            {
                throw new EntitasException("Cannot add component '" + pool.ComponentName(index) + "' to " + this + "!", "Entity is already destroyed.");
            }
            if (HasComponent(index))
            {
                throw new EntitasException("Cannot add component '" + pool.ComponentName(index) + "' to " + this + "!", "You should check if an entity already has the component before adding it or use entity.ReplaceComponent().");
            }
            components[index] = component;
            // Entitas raises an OnComponentAdded event here, which its pool listens to. This stub
            // has no entity events and calls its pool directly.
            pool.OnComponentChanged(this, index);
            return this;
        }

        public Entity RemoveComponent(int index)
        {
            if (!isEnabled)
            {
                throw new EntitasException("Cannot remove component '" + pool.ComponentName(index) + "' from " + this + "!", "Entity is already destroyed.");
            }
            if (!HasComponent(index))
            {
                throw new EntitasException("Cannot remove component '" + pool.ComponentName(index) + "' from " + this + "!", "You should check if an entity has the component before removing it.");
            }
            components[index] = null;
            pool.OnComponentChanged(this, index);
            return this;
        }

        public Entity ReplaceComponent(int index, IComponent component)
        {
            if (!isEnabled)
            {
                throw new EntitasException("Cannot replace component '" + pool.ComponentName(index) + "' on " + this + "!", "Entity is already destroyed.");
            }
            if (!HasComponent(index))
            {
                if (component != null)
                {
                    AddComponent(index, component);
                }
            }
            else if (component == null)
            {
                RemoveComponent(index);
            }
            else
            {
                // Entitas raises OnComponentReplaced with the old and new component, so groups can
                // tell an update from an add. Here a replace makes the same pool call as an add.
                components[index] = component;
                pool.OnComponentChanged(this, index);
            }
            return this;
        }

        public IComponent GetComponent(int index)
        {
            if (!HasComponent(index))
            {
                throw new EntitasException("Cannot get component '" + pool.ComponentName(index) + "' from " + this + "!", "You should check if an entity has the component before getting it.");
            }
            return components[index];
        }

        public bool HasComponent(int index)
        {
            return components[index] != null;
        }

        public bool HasComponents(int[] indices)
        {
            foreach (int index in indices)
            {
                if (components[index] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public bool HasAnyComponent(int[] indices)
        {
            foreach (int index in indices)
            {
                if (components[index] != null)
                {
                    return true;
                }
            }
            return false;
        }

        public Entity Retain(object owner)
        {
            if (!owners.Add(owner))
            {
                throw new EntityIsAlreadyRetainedByOwnerException(owner);
            }
            return this;
        }

        public void Release(object owner)
        {
            if (!owners.Remove(owner))
            {
                throw new EntityIsNotRetainedByOwnerException(owner);
            }
        }

        internal void Destroy()
        {
            for (int index = 0; index < components.Length; index++)
            {
                if (components[index] != null)
                {
                    RemoveComponent(index);
                }
            }
            isEnabled = false;
        }

        public override string ToString()
        {
            var names = new List<string>();
            for (int index = 0; index < components.Length; index++)
            {
                if (components[index] != null)
                {
                    names.Add(pool.ComponentName(index));
                }
            }
            return "Entity_" + creationIndex + "(" + string.Join(", ", names) + ")";
        }
    }
}

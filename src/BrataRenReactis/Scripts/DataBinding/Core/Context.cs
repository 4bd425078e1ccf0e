/*
 * Holds one named tree of DataNode values addressed by dot-separated paths, plus a per-context
 * resource cache. Writers use SetValue or the LoadObject methods, which flatten plain objects into
 * paths such as "player.hp". Readers either poll GetValue or attach a callback with
 * RegisterListener, which DataNode.SetValue later invokes. SetValue and GetValue<T> remember
 * path-to-node lookups in dataNodeCache, while the other lookups walk the tree each time. Path
 * lookup creates any missing node, so reading or listening on a path that was never written makes
 * an empty node there.
 */
using BrataRen.Framework.DataBinding.Utils;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Collections;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.Core
{
    [Serializable]
    public class Context
    {
        [SerializeField]
        private string contextId;

        [SerializeField]
        private DataNode root;
        /// <summary>
        /// Maps a full path string to its node. Entries are added on the first SetValue or
        /// GetValue&lt;T&gt; for a path, nothing here removes them, and the map is not serialized.
        /// </summary>
        private Dictionary<string, DataNode> dataNodeCache = new Dictionary<string, DataNode>();

        private ResourceCache resourceCache = new ResourceCache();

        public Context(string id)
        {
            this.contextId = id;
			// Loads the sprite atlases once per process; later constructions return early inside
			// Init.
			BrataRenAtlasManager.Init();
        }

		public void Init()
		{
			
		}

        public T GetResource<T>(string path) where T : UnityEngine.Object
        {
            return resourceCache.GetResource<T>(path);
        }

        public string ContextId
        {
            get { return contextId; }
        }

        public DataNode Root
        {
            get
            {
                // The root's own id is never matched by a path, since FindDataNode only compares
                // path segments against children.
                if (root == null)
                    root = new DataNode("context." + contextId, null);
                return root;
            }
        }

        public DataNode GetDataNode(string path)
        {
            return Root.FindDataNode(path);
        }

        private DataNode GetCachedDataNode(string path)
        {
            DataNode node = null;
            dataNodeCache.TryGetValue(path, out node);
            return node;
        }

        /// <summary>
        /// force is passed through to DataNode.SetValue, so with force an equal value still fires
        /// listeners. The node ignores a null value either way.
        /// </summary>
        public virtual void SetValue(string path, object value, bool force = false)
        {
            DataNode node = GetCachedDataNode(path);

            if (node == null)
            {
                node = Root.FindDataNode(path);
                if (node != null)
                {
                    dataNodeCache.Add(path, node);
                }
            }

            if (node == null)
                return;

            node.SetValue(value, force);
        }

        public virtual T GetValue<T>(string path)
        {
            DataNode node = GetCachedDataNode(path);

            if (node == null)
            {
                node = Root.FindDataNode(path);
                if (node != null)
                {
                    dataNodeCache.Add(path, node);
                }
            }

            if (node == null)
                return default(T);

            // Returns the stored object when it already is T, otherwise converts it with
            // Convert.ChangeType. For example, a stored int 3 read as string gives "3".
            return node.GetValue<T>();
        }

        public virtual object GetValue(string path)
        {
            // Walks the tree without touching dataNodeCache.
            return Root.FindDataNode(path).GetValue();
        }

        /// <summary>
        /// Adds the callback to the node's OnValueChanged and returns the current value so the
        /// caller can show it at once. A path with no value yet returns null but still creates the
        /// node, so a later SetValue on that path reaches the callback.
        /// </summary>
        public virtual object RegisterListener(string path, Action<object> onValueChanged)
        {
            DataNode node = Root.FindDataNode(path);
            if (node == null)
            {
                Debug.LogError("Error: Can't bind listener as data object doesn't exist.");
                return null;
            }

            node.OnValueChanged += onValueChanged;
            return node.GetValue();
        }

        public virtual void DeregisterListener(string path, Action<object> onValueChange)
        {
            DataNode node = Root.FindDataNode(path);
            if (node == null)
            {
                Debug.LogError("Error: Can't unbind listener as data object doesn't exist.");
            }
            // A delegate built from the same method on the same target compares equal, so this
            // removes the handler that RegisterListener added.
            node.OnValueChanged -= onValueChange;
        }

        public int GetNodeChildCount(string path)
        {
            DataNode node = Root.FindDataNode(path);
            if (node != null)
                return node.GetChildCount;

            return 0;
        }

        /// <summary>
        /// Assumes the children under rootPath are numbered 0..n-1, as LoadObjectsIntoContext
        /// creates them. For example, rootPath "items", child "owned" and three children set
        /// "items.0.owned", "items.1.owned" and "items.2.owned", with force off.
        /// </summary>
        public void SetValueForAllChildPaths(string rootPath, string child, object value)
        {
            int numOfChildNodes = GetNodeChildCount(rootPath);
            for (int i = 0; i < numOfChildNodes; i++)
            {
                string childNodePath = rootPath + "." + i + "." + child;
                SetValue(childNodePath, value);
            }

        }


        /// <summary>
        /// Stores each array element under path.i, so objects[2] with path "shop" lands at
        /// "shop.2".
        /// </summary>
        public void LoadObjectsIntoContext(string path, object[] objects)
        {
            for (int i = 0; i < objects.Length; ++i)
                LoadObjectIntoContext(path + "." + i.ToString(), objects[i]);
        }

        /// <summary>
        /// data must not be null. Primitives and strings are stored at path itself, and any other
        /// object is split into its public fields one level deep. For example, {hp = 5, ids = [7,
        /// 8]} at "p" writes "p.hp" = 5, "p.ids.0" = 7 and "p.ids.1" = 8. A field holding another
        /// non-enumerable object is stored whole at its own path and is not expanded.
        /// </summary>
        public void LoadObjectIntoContext(string path, object data)
        {
            Type dataType = data.GetType();

            if (dataType.IsPrimitive || data is string)
            {
                StoreFieldInContext(path, data);
            }
            else
            {
                var fields = dataType.GetFields();
                foreach (var fieldInfo in fields)
                {
                    object value = fieldInfo.GetValue(data);
                    // Null fields are skipped, so any earlier value at that path stays as it was.
                    if (value == null)
                        continue;

                    string pathValue = path + "." + fieldInfo.Name;

                    // Strings are enumerable too, so they are excluded here to keep each one as a
                    // single value.
                    if (!value.GetType().IsPrimitive && value is IEnumerable && !(value is string))
                    {
                        StoreEnumerableInContext(pathValue, value, fieldInfo);
                    }
                    else
                    {
                        StoreFieldInContext(pathValue, value);
                    }
                }
            }
        }

        private void StoreFieldInContext(string path, object data)
        {
            // Loads always force, so listeners fire even when the reloaded value equals the stored
            // one.
            SetValue(path, data, true);
        }

        private void StoreEnumerableInContext(string path, object data, FieldInfo fieldInfo)
        {
            string pathValue = string.Empty;
            var list = data as IEnumerable;

            int index = 0;
            // Items are stored whole at path.index and are not split into fields.
            foreach (var item in list)
            {
                pathValue = path;
                pathValue += "." + (index).ToString();
                StoreFieldInContext(pathValue, item);
                ++index;
            }
        }
    }
}

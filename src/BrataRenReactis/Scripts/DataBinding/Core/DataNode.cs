/*
 * One node of a path-addressed value tree, holding an optional value, a list of named children and
 * an OnValueChanged callback that SetValue invokes. FindDataNode resolves a dotted path one
 * segment at a time and creates each missing child on the way. A lookup therefore yields a node,
 * and building the tree needs no separate insert step. Typed reads convert the stored object on
 * demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.Core
{
    public class DataNode
    {

        public Action<object> OnValueChanged;

        private object value;

        [SerializeField]
        private string nodeId;

        [SerializeField]
        private DataNode parent;
        /// <summary>
        /// Records the runtime type of the last stored value and is updated on every accepted
        /// SetValue.
        /// </summary>
        private Type typeInfo;
        private string pathSeparator = ".";

        [SerializeField]
        private List<DataNode> children = new List<DataNode>();

        public DataNode(string nodeId, DataNode parent)
        {
            this.nodeId = nodeId;
            this.parent = parent;
        }

        public string NodeId
        {
            get { return nodeId; }
        }

        public int GetChildCount
        {
            get { return children.Count; }
        }

        public void SetValue(object value, bool force = false)
        {
            // Null is never stored, so this method cannot clear a node back to null, and listeners
            // are not called for it.
            if (value == null)
                return;

            // object.Equals compares boxed primitives and strings by value, so setting 5 twice
            // fires listeners once unless force is true.
            if (!force && object.Equals(this.value, value))
                return;

            this.value = value;

            typeInfo = this.value.GetType();

            if (OnValueChanged != null)
                OnValueChanged(value);
        }

        public object GetValue()
        {
            return value;
        }

        public T GetValue<T>()
        {
            if (value is T)
                return (T)value;

            try
            {
                if (value == null) return default(T);
                // Only InvalidCastException is rewrapped with the node id. Other conversion
                // errors, such as FormatException for "abc" read as int, pass through unchanged.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException) { throw new InvalidCastException(string.Format("Can't cast value '{0}' of node '{1}' to type '{2}'",
                value, nodeId, typeof(T))); }
        }

        /// <summary>
        /// Counts through an enumerable value and returns the item at position index. It returns
        /// null when the value is not enumerable or index is past the end; for example, value [4,
        /// 9] with index 1 gives 9.
        /// </summary>
        public object GetValue(int index)
        {
            if (value is IEnumerable)
            {

                int i = 0;
                IEnumerable list = value as IEnumerable;
                foreach (var item in list)
                {
                    if (i == index)
                        return item;
                    ++i;
                }

            }
            return null;
        }

        public DataNode FindDataNode(string path)
        {
            // Splits at the first separator only, so "a.b.c" looks up child "a" here and passes
            // "b.c" on to it.
            int pathIndex = path.IndexOf(pathSeparator);
            string firstNodeId = path;
            string rest = string.Empty;
            if (pathIndex >= 0)
            {
                firstNodeId = path.Substring(0, pathIndex);
                rest = path.Substring(pathIndex + 1);
            }

            DataNode node = GetChildNode(firstNodeId);
            if (node == null)
                return null;
            // A trailing separator leaves rest empty, so "a." resolves to child "a".
            return string.IsNullOrEmpty(rest) ? node : node.FindDataNode(rest);
        }

        /// <summary>
        /// Searches linearly by id, and the first child with a matching id wins.
        /// </summary>
        private DataNode GetChildNode(string childId)
        {
            DataNode childNode = null;
            for (int i = 0; i < children.Count; ++i)
            {
                DataNode node = children[i];
                if (node.NodeId == childId)
                {
                    childNode = node;
                    break;
                }
            }

            if (childNode == null)
                return CreateChild(childId);

            return childNode;
        }

        private DataNode CreateChild(string childId)
        {
            DataNode newChild = new DataNode(childId, this);
            children.Add(newChild);
            return newChild;
        }

    }
}

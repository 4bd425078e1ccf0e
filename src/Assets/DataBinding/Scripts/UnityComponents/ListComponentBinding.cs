/*
 * Turns a comma-separated string from the context into scroll list items, one per entry. A new
 * value, or any value when alwaysUpdate is set, sends the current items to an inactive pool and
 * builds new ones, reusing pooled items before instantiating the prefab. Each item gets a
 * RootPathComponent whose root path is its entry, so relative bindings inside the item resolve
 * under that entry. At end of frame the layout is recalculated, child contexts and paths are
 * re-resolved, every item is activated and OnListItemsCreatedEvent fires.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.DataBinding.Utils;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;

	public class ListComponentBinding : ComponentBinding<ScrollRect, string>
	{
		public delegate void OnListItemsCreatedDelegate();
		/// <summary>
		/// Raised after the deferred pass in SendItemsCreatedEvent has activated the items, not
		/// when CreateListObjects returns.
		/// </summary>
		public event OnListItemsCreatedDelegate OnListItemsCreatedEvent;

        public delegate void OnListItemsDestroyedDelegate();
        /// <summary>
        /// Raised on every clear, including one that found no items.
        /// </summary>
        public event OnListItemsDestroyedDelegate OnListItemsDestroyedEvent;

		public ListItemComponentBinding prefab;
		public Transform scrollContent;

		[Tooltip("This forces the list to always update even if the list string is the same.")]
		public bool alwaysUpdate;

		/// <summary>
		/// Last list string built or cleared; a rebuild is skipped while the incoming value matches
		/// it.
		/// </summary>
		private string oldValue;
		private List<ListItemComponentBinding> listItems = new List<ListItemComponentBinding>();
        /// <summary>
        /// Holds items deactivated by ClearListObjects, handed out first-in first-out before any
        /// new prefab instance is made.
        /// </summary>
        private Queue<ListItemComponentBinding> inactivePool = new Queue<ListItemComponentBinding>();
        private List<RootPathComponent> rootPathComponentsCache = new List<RootPathComponent>();
        /// <summary>
        /// When false, entries leave an item's root path alone, so a pooled item keeps the root
        /// path from its previous use.
        /// </summary>
        public bool SetRootPath = true;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Clear()
        {
            ClearListObjects();
        }

        public List<ListItemComponentBinding> GetCurrentListItems()
        {
            return new List<ListItemComponentBinding>(listItems);
        }

        public List<T> GetCurrentListItems<T>()
        {
            var items = new List<T>();
            foreach (var listItem in listItems)
            {
                items.Add(listItem.GetComponent<T>());
            }
            return items;
        }

        private ListItemComponentBinding GetItemPrefab()
        {
            if (inactivePool.Count > 0)
            {
                return inactivePool.Dequeue();
            }
            var newItem = Instantiate(prefab);
            return newItem;
        }

        private void ReturnItemPrefab(ListItemComponentBinding item)
        {
            item.gameObject.SetActive(false);
            inactivePool.Enqueue(item);
        }

		private void CreateListObjects(string newValue)
		{
			if (string.IsNullOrEmpty(newValue))
				return;

			// Entries are not trimmed: "a, b" yields "a" and " b", and an empty entry between two
			// commas still creates an item.
			var items = newValue.Split(',');
			foreach (var item in items)
			{
				var newItem = GetItemPrefab();
			    
			    var rootPathComponent = newItem.GetComponent<RootPathComponent>();
                if(rootPathComponent == null)
                    rootPathComponent = newItem.gameObject.AddComponent<RootPathComponent>();

			    if (rootPathComponent != null && !rootPathComponentsCache.Contains(rootPathComponent))
			    {
                    rootPathComponentsCache.Add(rootPathComponent);
			    }

			    if (SetRootPath)
			    {
			        // With the value "heroes.0,heroes.1", a child binding whose path is "name"
			        // resolves to "heroes.0.name" in the first item.
			        rootPathComponent.RootPath = item;
			    }

                if (DBLogger.loggingEnabled)
				    DBLogger.LogWarning("Root path set to: " + rootPathComponent.rootPath);

				// SetParent keeps the world transform by default, so local position and scale are
				// reset after parenting.
				newItem.transform.SetParent(scrollContent.transform);
				listItems.Add(newItem);
				newItem.transform.localPosition = Vector3.zero;
				newItem.transform.localScale = Vector3.one;
				// Giving the item the list's context makes its ResolveContext return at once.
				newItem.ComponentContext = context;
				newItem.name = item;
			}
			StartCoroutine(SendItemsCreatedEvent());
			oldValue = newValue;
		}

		IEnumerator SendItemsCreatedEvent()
		{
			yield return new WaitForEndOfFrame();
			// first force a layout calc so the RefreshPath calcs correctly
			scrollContent.GetComponent<LayoutGroup>().CalculateLayoutInputVertical();

            // because we have activated multiple root nodes with the same data rootnodes we need to call RefreshChildPaths to reset the internal paths correctly
            //  otherwise each item will have the same paths - compound for arrays
		    foreach (var pathComponent in rootPathComponentsCache)
			 {
                pathComponent.RefreshChildPaths();
			 }

			foreach (var item in listItems)
			{
			     //activate them all after their paths have been sorted
                item.gameObject.SetActive(true);
			}

			if (OnListItemsCreatedEvent != null)
				OnListItemsCreatedEvent();
		}

		private void ClearListObjects()
		{
		    foreach (var item in listItems)
		    {
		        // Detached from the content before pooling, so pooled items do not stay under the
		        // scroll view.
		        item.transform.SetParent(null);
				item.Dispose();
                ReturnItemPrefab(item);
		    }

			listItems.Clear();
		    rootPathComponentsCache.Clear();
			if(OnListItemsDestroyedEvent != null)
				OnListItemsDestroyedEvent();

		}

		protected override void OnValueChanged(string newValue)
		{
			// here we clear and rebuild any lists that do not match
			if (alwaysUpdate || string.Compare(oldValue, newValue) != 0)
			{
				// Starting from a null oldValue, an empty string still counts as a change, because
				// string.Compare orders null before empty.
				if (string.IsNullOrEmpty(newValue))
				{
					ClearListObjects();
					oldValue = newValue;
				}
				else
				{
					if (DBLogger.loggingEnabled)
						Debug.LogWarning("Creating list items: " + gameObject.name);
					ClearListObjects();
					CreateListObjects(newValue);
				}
			}
		}
	}
}

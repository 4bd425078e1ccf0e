/*
 * Keeps at most one context UI per anchor transform. AssignContextUI first clears any UI already
 * on the anchor, then builds a new one from the prefab path that DataProvider gives for the id. It
 * makes sure the new object has a ContextUI component, attaches it and records it under the
 * anchor. Execute runs each tick and drops entries whose UI is gone, inactive or attached
 * elsewhere, or whose anchor is inactive in the hierarchy. The constructor needs DataProvider and
 * ObjectFactory already registered with the ServiceLocator.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.UI.Context;

namespace BrataRen.MergeKingdom.Controllers
{
	public class ContextUIController : IExecuteSystem
	{
		private DataProvider dataProvider;

		private ObjectFactory objectFactory;

		/// <summary>
		/// Anchor to UI map; an entry can go stale when its UI is destroyed, deactivated or
		/// reattached to another anchor, so reads go through FindContextUI.
		/// </summary>
		private Dictionary<Transform, ContextUI> assigned = new Dictionary<Transform, ContextUI>();

		/// <summary>
		/// Reused buffer for Execute, so it doesn't allocate a new list on every tick.
		/// </summary>
		private List<Transform> released = new List<Transform>();

		public ContextUIController()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
		}

		public ContextUI AssignContextUI(string id, Transform anchor)
		{
			return AssignContextUI<ContextUI>(id, anchor);
		}

		public T AssignContextUI<T>(string id, Transform anchor) where T : ContextUI
		{
			// A null anchor gets no UI and returns null, so callers must check the result.
			if (anchor == null)
			{
				return null;
			}

			// The old UI is detached before the new one is made, so an anchor never holds two.
			DisableContextUI(anchor);

			GameObject instance = objectFactory.CreateUIObjectFromResources(dataProvider.GetContextUIPrefabPath(id));
			ContextUI contextUI = instance.GetComponent<ContextUI>();
			if (contextUI == null)
			{
				contextUI = instance.AddComponent<ContextUI>();
			}

			ObjectViewController objectView = anchor.GetComponent<ObjectViewController>();
			// Objects with an ObjectViewController attach at its ContextAnchor; other anchors use
			// their own transform.
			contextUI.Attach(id, anchor, objectView != null ? objectView.ContextAnchor : anchor);
			assigned[anchor] = contextUI;
			// The "as" cast gives null when the created component is not a T, even though it is
			// still assigned and attached.
			return contextUI as T;
		}

		public T GetContextUI<T>(Transform anchor)
		{
			ContextUI contextUI = FindContextUI(anchor);
			// Looks up T on the UI's own object, so T may be any component on the prefab;
			// default(T) when there is no live UI.
			return contextUI != null ? contextUI.GetComponent<T>() : default(T);
		}

		public void DisableContextUI(Transform anchor)
		{
			// ReferenceEquals only catches a true null; Unity's overloaded == also treats
			// destroyed objects as null, so this still lets entries for destroyed anchors be
			// removed.
			if (ReferenceEquals(anchor, null))
			{
				return;
			}

			ContextUI contextUI;
			assigned.TryGetValue(anchor, out contextUI);
			assigned.Remove(anchor);
			// The entry is removed in every case, but Detach runs only if the UI still belongs to
			// this anchor and is active.
			if (contextUI != null && contextUI.anchor == anchor && contextUI.gameObject.activeSelf)
			{
				contextUI.Detach();
			}
		}

		private ContextUI FindContextUI(Transform anchor)
		{
			ContextUI contextUI;
			// Here the overloaded != is used, so a destroyed anchor returns null before the
			// dictionary is read.
			if (anchor != null && assigned.TryGetValue(anchor, out contextUI))
			{
				if (contextUI != null && contextUI.anchor == anchor && contextUI.gameObject.activeSelf)
				{
					return contextUI;
				}
			}
			return null;
		}

		public void Execute()
		{
			released.Clear();
			foreach (KeyValuePair<Transform, ContextUI> pair in assigned)
			{
				// FindContextUI returns null for a destroyed anchor first, so the short-circuit
				// keeps gameObject from being read on it.
				if (FindContextUI(pair.Key) == null || !pair.Key.gameObject.activeInHierarchy)
				{
					released.Add(pair.Key);
				}
			}
			// Second pass because DisableContextUI removes keys, and changing the dictionary
			// during the first foreach would throw.
			foreach (Transform anchor in released)
			{
				DisableContextUI(anchor);
			}
		}
	}
}

/*
 * Loads Unity assets from Resources by path and type and keeps each successful load in a
 * dictionary for later calls. Failed loads are not cached, so a missing asset is looked up again
 * on every request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.Core
{

	public class CacheData
	{
		public object data;
		public string path;
	}

	public class ResourceCache
	{
		private Dictionary<string, CacheData> resourceCache = new Dictionary<string, CacheData>();

		public T GetResource<T>(string path) where T : UnityEngine.Object
		{
			CacheData resource = null;
			// Type is part of the key, so the same path loaded as Sprite and as Texture2D is
			// cached as two entries.
			string key = path + "|" + typeof(T).FullName;
			if (resourceCache.ContainsKey(key))
			{
				resource = resourceCache[key];
			}

			if (resource == null)
			{
				T resourceObject = (T)Resources.Load<T>(path);
				if (resourceObject != null)
				{
					resource = new CacheData();
					resource.data = resourceObject;
					resource.path = path;
					resourceCache.Add(key, resource);
				}
			}
			if (resource == null)
				return null;
			T castedResult = resource.data as T;
			if (castedResult != null)
				return castedResult;
			try
			{
				if (resource.data == null) return null;
				return (T)System.Convert.ChangeType(resource.data, typeof(T));
			}
			catch (System.InvalidCastException) { throw new System.InvalidCastException(string.Format("Can't cast value '{0}' of node '{1}' to type '{2}'",
				resource.data, resource.path, typeof(T))); }
		}
	}
}

/*
 * Lazily created shared instance that serves JSON settings from Resources. The first read of a
 * path loads and parses its TextAsset once and caches the top-level properties. Later reads of
 * that path use the cache. ToValue turns arrays into lists and objects into nested dictionaries.
 * Arrays whose items are all strings naming loadable types become lists of Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrataRen.Framework.Context
{
	public class Context
	{
		private static Context instance;
		private readonly Dictionary<string, Dictionary<string, object>> settings = new Dictionary<string, Dictionary<string, object>>();

		public static Context GetInstance()
		{
			if (instance == null)
			{
				instance = new Context();
			}
			return instance;
		}

		public bool ContainsData(string i_path, string i_key)
		{
			return GetSettings(i_path).ContainsKey(i_key);
		}

		public object GetData(string i_path, string i_key)
		{
			object value;
			return GetSettings(i_path).TryGetValue(i_key, out value) ? value : null;
		}

		private Dictionary<string, object> GetSettings(string i_path)
		{
			Dictionary<string, object> values;
			if (!settings.TryGetValue(i_path, out values))
			{
				values = new Dictionary<string, object>();
				TextAsset file = Resources.Load<TextAsset>(i_path);
				if (file != null)
				{
					foreach (var property in JObject.Parse(file.text).Properties())
					{
						values[property.Name] = ToValue(property.Value);
					}
				}
				// The result is cached even when the file is missing, so that path stays empty and
				// is never loaded again.
				settings[i_path] = values;
			}
			return values;
		}

		private static object ToValue(JToken i_token)
		{
			if (i_token.Type == JTokenType.Array)
			{
				List<object> items = i_token.Select(ToValue).ToList();
				// Example: ["System.String","System.Int32"] gives a List<Type>, while
				// ["System.String","x"] or an empty array stays a List<object>.
				List<Type> types = items.Select(item => item is string name ? FindType(name) : null).ToList();
				if (items.Count > 0 && types.All(type => type != null))
				{
					return types;
				}
				return items;
			}
			if (i_token.Type == JTokenType.Object)
			{
				return ((JObject)i_token).Properties().ToDictionary(property => property.Name, property => ToValue(property.Value));
			}
			// Scalars give their raw value; a JSON null gives null.
			return ((JValue)i_token).Value;
		}

		private static Type FindType(string i_name)
		{
			// Full type names only; the first assembly holding the name wins, and null is returned
			// when none does.
			return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(i_name)).FirstOrDefault(type => type != null);
		}
	}
}

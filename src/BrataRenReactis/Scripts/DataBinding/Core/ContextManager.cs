/*
 * Keeps a process-wide registry of Context objects keyed by ContextId, reached through the lazily
 * created Inst singleton. RefreshContextComponents hands scene components their context by id.
 * ResolveAllComponentBindingContexts tells each ComponentBinding in the scene to re-resolve its
 * context and then refresh its path.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.Core
{
	public class ContextManager
	{
		private static ContextManager contextManager;

		private Dictionary<string, Context> registeredContexts = new Dictionary<string, Context>();

		public void RefreshContextComponents()
		{
			// FindObjectsOfType only returns components on active objects, so components on
			// inactive objects are not assigned here.
			UnityComponents.ContextComponent[] contextComponents = GameObject.FindObjectsOfType<UnityComponents.ContextComponent>();
			for (int i = 0; i < contextComponents.Length; ++i)
			{
				UnityComponents.ContextComponent targetContextComponent = contextComponents[i];

				// A component that already holds a context keeps it, so a later registration under
				// the same id does not replace it.
				if (targetContextComponent.Context != null)
					continue;

				// The indexer returns null for unknown ids, which leaves the component unassigned
				// until a later refresh.
				Context targetContext = this[targetContextComponent.GetTargetContextId()];
				if (targetContext != null)
				{
					DBLogger.LogFormat("Found and registered context with name: {0} in ContextManager",
						targetContextComponent.GetTargetContextId());
					targetContextComponent.Context = targetContext;
				}
			}
		}

		public void ResolveAllComponentBindingContexts()
		{
			UnityComponents.ComponentBinding[] componentBindings = GameObject.FindObjectsOfType<UnityComponents.ComponentBinding>();
			for (int i = 0; i < componentBindings.Length; ++i)
			{
				UnityComponents.ComponentBinding targetProperyBinder = componentBindings[i];
				targetProperyBinder.ResolveContext();
				targetProperyBinder.RefreshPath();
			}
		}

		public bool RegisterContext(Context context)
		{
			// The first context registered under an id wins; a duplicate returns false and is not
			// stored.
			if (registeredContexts.ContainsKey(context.ContextId))
			{
				DBLogger.LogWarning(string.Format("Warning: Context with id: {0} has already been registered.", context.ContextId));
				return false;
			}

			registeredContexts.Add(context.ContextId, context);
			return true;
		}

		public bool DeregisterContext(string id)
		{
			if (!registeredContexts.ContainsKey(id))
			{
				DBLogger.LogWarning(string.Format("Warning: Context with id: {0} has not been registered.", id));
				return false;
			}

			registeredContexts.Remove(id);
			return true;
		}

		public Context this[string id]
		{
			get
			{
				if (!registeredContexts.ContainsKey(id))
					return null;

				return registeredContexts[id];
			}
		}

		public static ContextManager Inst
		{
			get
			{
				if (contextManager == null)
					contextManager = new ContextManager();
				return contextManager;

			}
		}
	}
}

using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
	using Context = BrataRen.Framework.DataBinding.Core.Context;

	/// <summary>
	/// This is the component that finds and registers a context with a Unity Component
	/// This component must be set in every gameObject that needs a context to be bound to in order to function correctly
	/// </summary>
	public class ContextComponent : MonoBehaviour
	{
		/// <summary>
		/// The lookup happens once, in Awake. Bindings resolved later read Context from here.
		/// </summary>
		[Tooltip("Id of the context object to be found in the ContextManager")]
		public string targetContextId;
		private Context internalContext;

		void Awake()
		{
			DBLogger.LogFormat("Attempting to register context with Id: {0}", targetContextId);
			internalContext = ContextManager.Inst[targetContextId];
		}

		public string GetTargetContextId()
		{
			return targetContextId;
		}

		/// <summary>
		/// Requires Awake to have found a context.
		/// </summary>
		public string GetContextName()
		{
			return internalContext.ContextId;
		}

		public Context Context
		{
			get { return internalContext; }
			// Lets code in the same assembly swap the context after Awake.
			internal set { internalContext = value; }
		}
	}
}

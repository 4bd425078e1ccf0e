using System.Collections;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
	using Context = BrataRen.Framework.DataBinding.Core.Context;

	/// <summary>
	/// Base binding. It finds a Context from a parent binding or an ancestor ContextComponent,
	/// prefixes its path with every ancestor RootPathComponent, and owns one BindingObject for the
	/// resulting path.
	/// </summary>
	public class ComponentBinding : MonoBehaviour
	{
		protected string origPath;
		public string path;

		// if the WithIndex function is used on a context value to create a SpriteBinding/TextBindings etc, then this is the expression that will be
		// used to look up that transformed value eg: I_a64855842809dfa6bda80818c7a217
		public string indexPath;
		protected Context context;
		protected BindingObject bindingObject;
		protected ComponentBinding parentComponent;
		protected string internalPath;
        protected bool originalPathSet = false;
        protected bool inited;

		/// <summary>
		/// InitComponent is started from both Awake and Start. ResolveContext returns early once a
		/// context is set, and SetupBinding only creates a BindingObject while none exists, so the
		/// second run mostly re-resolves the path.
		/// </summary>
		protected virtual void Awake()
		{
			StartCoroutine(InitComponent());
		}

		protected virtual void Start()
		{
			StartCoroutine(InitComponent());
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Returns default(T) until a context has been resolved. childPath is joined to the
		/// resolved path with a dot.
		/// </summary>
		public T GetChildContextData<T>(string childPath)
		{
			if (context != null)
				return context.GetValue<T>(ContextPath + "." + childPath);
			else
				return default(T);
		}

		public void SetChildContextData(string childPath, object value, bool force = false)
		{
			if (context != null)
				context.SetValue(ContextPath + "." + childPath, value, force);
		}

		/// <summary>
		/// Context lookup and path resolution both walk up the hierarchy, so they wait until the
		/// object is parented. An object that never gets a parent never sets inited.
		/// </summary>
		protected IEnumerator InitComponent()
		{
			while (transform.parent == null)
			{
				yield return new WaitForEndOfFrame();
			}
			// Start from the raw path. RefreshPath then stores the prefixed result through
			// ContextPath.
			internalPath = path;
			ResolveContext();
			RefreshPath();
			SetupBinding();
			inited = true;
		}

		protected void SetupBinding()
		{
			// Without a context no BindingObject is created. inited still becomes true, but the
			// generic subclass coroutines keep waiting on bindingObject.
			if (ComponentContext != null && bindingObject == null)
			{
				bindingObject = new BindingObject();
				bindingObject.Init(internalPath, ComponentContext);
			}
		}

        protected virtual void OnDestroy()
        {
            
        }

		public void ResolveContext()
		{
			if (ComponentContext != null)
				return;

			// first see if we have a parent context (this is the case with ListItems
			parentComponent = transform.GetComponentInParent<ComponentBinding>();
			// A parent binding's context takes priority over a ContextComponent.
			// GetComponentInParent also returns this object itself, whose context is still null
			// here, so that case falls through.
			if (parentComponent != null && parentComponent.context != null)
				ComponentContext = parentComponent.context;

			// if we have a context available then assign our context reference ready for consumption later
			if (ComponentContext == null)
			{
				// Look for a Context element in the hierarchy of objects now it may exists as a top level object
				// otherwise this will return the closest parent context
				var getContextQuery = transform.GetComponentInParent<ContextComponent>();
				if (getContextQuery != null)
					ComponentContext = getContextQuery.Context;
			}

			if (ComponentContext == null)
				DBLogger.LogWarningFormat("Error: Unable to find context object in item: {0} ", gameObject.name);
		}
		
		/// <summary>
		/// Example: path "gold", parent root "item0" and grandparent root "player" give
		/// "player.item0.gold". An empty path gives "player.item0".
		/// </summary>
		public virtual void RefreshPath()
		{
			var path = this.path;
			ResolvePath(transform, ref path);
			ContextPath = path;
		}
        
		protected virtual void ResolvePath(Transform node, ref string path)
		{
			var rootPathComponent = node.GetComponent<RootPathComponent>();

			if (rootPathComponent != null && !string.IsNullOrEmpty(rootPathComponent.rootPath))
				path = path.Insert(0, rootPathComponent.rootPath + ((path.Length > 0) ? "." : string.Empty));

			if (node.parent != null)
				ResolvePath(node.parent, ref path);
		}

		protected virtual void OnRefreshComponent() {}

		public virtual string ContextPath
		{
			get { return internalPath; }
			// Null or empty values are ignored, so the previous internalPath is kept. The refresh
			// only runs while active and enabled.
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					internalPath = value;
					if (bindingObject != null)
						bindingObject.SetPath(internalPath);
					if (isActiveAndEnabled)
						OnRefreshComponent();
				}
			}
		}

		public Context ComponentContext
		{
			get { return context; }
			set { context = value; }
		}
	}

	public abstract class ComponentBinding<TComponent, TData> : ComponentBinding
	{
		protected TComponent component;
		
		protected override void Awake()
		{
			base.Awake();
			component = GetComponent<TComponent>();
			// StartCoroutine runs InitComponent up to its first yield. If the object is already
			// parented, the path is resolved before this line; otherwise internalPath is still
			// unset and the setter ignores it.
			ContextPath = internalPath;
		}

		protected virtual TData LoadResource(string path)
		{
			return default(TData);
		}


		protected virtual bool ProcessValueString(string newValue)
		{
			if (string.IsNullOrEmpty(newValue))
				return false;
			var trimmedValue = newValue;
			if (trimmedValue[0] == '@')
			{
                context.SetValue(internalPath, LoadResource(trimmedValue.Substring(1)));
				return true;
			}
			return false;
		}

		protected virtual void OnBindingValueChangedEvent(object newValue)
		{
			// first detect if we have a string value and perform special string formatting, otherwise assume it's TData type
			if (newValue is string && ProcessValueString(newValue as string))
				return;

			TData valueData;

			// indexPath is a format string with {0}, filled with a string or int value. Any other
			// type leaves the key empty. The result is read from the context, not from
			// bindingObject.
			if (!string.IsNullOrEmpty(indexPath))
			{
				// the context stores values using a special BitHelper IndexPath string that transforms the path so we can use something like TextBinding(player.winnings) to
				// look up context.GetValue(string.Format("player.I_{0}", switchIndex("winnings"))) - thus returning the value we need with the WithIndex syntax.
				var newIndexPath = string.Empty;
				if (newValue is string)
					newIndexPath = string.Format(indexPath, newValue as string);
				else
					if (newValue is int)
						newIndexPath = string.Format(indexPath, (int)newValue);

				valueData = context.GetValue<TData>(newIndexPath);
				OnValueChanged(valueData);
				return;
			}

			// If the value is not already TData, it is re-read from bindingObject as TData.
			if (newValue is TData)
				valueData = (TData)newValue;
			else
				valueData = bindingObject.GetValue<TData>();

			OnValueChanged(valueData);
		}

		protected abstract void OnValueChanged(TData value);

		/// <summary>
		/// Both coroutines wait for init and a BindingObject. The refresh pushes the current value
		/// once, so the component shows it before any change arrives.
		/// </summary>
		protected virtual void OnEnable()
		{
			// BindingObjects are created during startup so we can be reasonably sure all the values will be there by Awake
            StartCoroutine(RegisterBindingObjectListener());
            StartCoroutine(OnRefreshComponentRoutine());
		}

		protected virtual void OnDisable()
		{
            // Every enable registers a listener again, so it must be removed here to avoid
            // duplicates across enable cycles.
            if (!inited || bindingObject == null)
                return;

			bindingObject.DeregisterValueChangedListener(OnBindingValueChangedEvent);
		}

        /// <summary>
        /// Releases the BindingObject this binding owns. The base OnDestroy is empty.
        /// </summary>
        protected override void OnDestroy()
        {
            if (bindingObject != null)
            {
                bindingObject.DeregisterValueChangedListener(OnBindingValueChangedEvent);
                bindingObject.OnDestroy();
                bindingObject = null;
            }
        }

		protected override void OnRefreshComponent()
		{
			StartCoroutine(OnRefreshComponentRoutine());
		}

		protected IEnumerator OnRefreshComponentRoutine()
		{
			while (!inited || bindingObject == null)
			{
				yield return new WaitForEndOfFrame();
			}
			OnBindingValueChangedEvent(bindingObject.GetValue());
		}
		
		protected IEnumerator RegisterBindingObjectListener()
		{
			while (!inited || bindingObject == null)
			{
				yield return new WaitForEndOfFrame();
			}
			bindingObject.RegisterValueChangedListener(OnBindingValueChangedEvent);
		}
	}
}

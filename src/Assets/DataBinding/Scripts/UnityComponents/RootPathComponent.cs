using System.Collections.Generic;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
    /// <summary>
    /// This component is a special use component that is used for resolving path definitions in prefabs.
    /// Any ComponentBinding with a path that is relative will be resolved with this component if it is a parent of that component, thus allowing for fixed prefab paths
    /// which can be resolved to different root paths at runtime.
    /// </summary>
	public class RootPathComponent : MonoBehaviour
	{
		public string rootPath = string.Empty;
	    private List<ComponentBinding> components;
		// Set this root path variable to change the path prefix of the child bindings
		public string RootPath { set { rootPath = value; } }

	    void Start()
	    {
	        // Caches only active child bindings.
	        components = new List<ComponentBinding>(transform.GetComponentsInChildren<ComponentBinding>());
	    }
        
        public void RefreshChildPaths()
        {
            // Inactive children are included because list items are still inactive when this runs.
            components = new List<ComponentBinding>(transform.GetComponentsInChildren<ComponentBinding>(true));
            foreach(var comp in components)
            {
                if (comp == this)
                    continue;
                // The context is resolved before the path, so the ContextPath setter can update an
                // existing BindingObject.
                comp.ResolveContext();
                comp.RefreshPath();
            }
        }
	}
}

/*
 * Sits on a panel root. It indexes the child IGramView components by id and passes lifecycle calls
 * on to its registered controllers. Views are gathered and initialised on the first GetView call.
 * OnAppear activates the GameObject before notifying controllers, so they see an active hierarchy;
 * OnDisappear notifies them before deactivating.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    public class DraneDexPanelView : MonoBehaviour
    {
        private readonly List<IDraneDexController> controllers = new List<IDraneDexController>();
        private Dictionary<string, IGramView> views;

        public T GetView<T>(string viewId) where T : class, IGramView
        {
            // The index is built only once, so children added after the first lookup are not
            // found, and Init runs once per view.
            if (views == null)
            {
                views = new Dictionary<string, IGramView>();
                // Passing true includes inactive children, so views inside hidden objects are
                // found too. When two views share an id, the later one overwrites the earlier.
                foreach (IGramView view in GetComponentsInChildren<IGramView>(true))
                {
                    view.Init();
                    views[view.GetId()] = view;
                }
            }
            views.TryGetValue(viewId, out IGramView found);
            // An unknown id and a view of the wrong type both return null.
            return found as T;
        }

        public MonoBehaviour GetView(string viewId)
        {
            return GetView<IGramView>(viewId) as MonoBehaviour;
        }

        public void AssignController(IDraneDexController controller)
        {
            // Adding the same controller twice has no effect, so it receives each callback once.
            if (!controllers.Contains(controller))
                controllers.Add(controller);
        }

        public List<IDraneDexController> GetControllers()
        {
            return controllers;
        }

        public void OnAppear()
        {
            gameObject.SetActive(true);
            // ToArray iterates a copy, so a callback that assigns a controller does not break the
            // loop.
            foreach (IDraneDexController controller in controllers.ToArray())
                controller.OnAppear();
        }

        public void OnRefresh()
        {
            foreach (IDraneDexController controller in controllers.ToArray())
                controller.OnRefresh();
        }

        public void OnDisappear()
        {
            foreach (IDraneDexController controller in controllers.ToArray())
                controller.OnDisappear();
            gameObject.SetActive(false);
        }
    }
}

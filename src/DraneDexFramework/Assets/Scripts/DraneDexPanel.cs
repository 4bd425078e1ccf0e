/*
 * Serializable description of one UI panel. It loads the panel's prefab from Resources and
 * instantiates it hidden under a parent; callers can then reorder it, fetch its view component, or
 * destroy it. Instantiate must run first, because the other methods use the instance it creates.
 */
using System;
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    [Serializable]
    public class DraneDexPanel
    {
        public string panelId;
        public string prefabPath;
        public int siblingIndex;

        private GameObject instance;

        public void Instantiate(Transform parent, bool worldPositionStays)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            // A prefab that is not found throws here, rather than leaving instance null.
            if (prefab == null)
                throw new Exception("[DraneDex] panel prefab not found in path " + prefabPath);
            instance = UnityEngine.Object.Instantiate(prefab, parent, worldPositionStays);
            instance.name = panelId;
            // The panel starts hidden. Showing it is left to the caller, for example through
            // DraneDexPanelView.OnAppear, which activates the GameObject.
            instance.SetActive(false);
        }

        public void UpdateSiblingIndex()
        {
            // Sets the position among siblings under the parent, which decides draw order within a
            // UI canvas.
            instance.transform.SetSiblingIndex(siblingIndex);
        }

        public T GetView<T>() where T : DraneDexPanelView
        {
            return instance.GetComponent<T>();
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(instance);
        }
    }
}

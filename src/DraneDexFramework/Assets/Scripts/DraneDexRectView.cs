/*
 * IGramView that caches its RectTransform in Init. rectTransform stays null until
 * DraneDexPanelView indexes this view on its first lookup.
 */
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    public class DraneDexRectView : MonoBehaviour, IGramView
    {
        public string id;
        public RectTransform rectTransform { get; private set; }

        public void Init()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        public string GetId()
        {
            return id;
        }
    }
}

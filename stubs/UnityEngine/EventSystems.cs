// Stand-in for UnityEngine.EventSystems: the scene's EventSystem (current while enabled) and its raycast
// of the pointer against the active UI graphics under a Canvas whose rectangle holds the screen position.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            if (current == null) current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>())
            {
                if (!graphic.isActiveAndEnabled || graphic.GetComponentInParent<Canvas>() == null) continue;
                Transform t = graphic.transform;
                Rect rect = t is RectTransform rt ? rt.rect : new Rect();
                Vector3 scale = t.lossyScale;
                Vector3 local = eventData.position - (Vector2)t.position;
                // Tests the rect in scaled, unrotated local space and puts later-found graphics
                // first, where Unity sorts hits by draw order.
                if (rect.Contains(new Vector2(scale.x == 0 ? 0 : local.x / scale.x, scale.y == 0 ? 0 : local.y / scale.y)))
                    raycastResults.Insert(0, new RaycastResult { gameObject = graphic.gameObject, module = this });
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public EventSystem module { get; set; }
    }
}

/*
 * Extension methods that change one axis of a RectTransform's anchored position or its height and
 * keep the other axis. Each builds a new Vector2 because these struct properties are read and
 * written as whole values.
 */
namespace BrataRen.Framework.DataBinding.UnityComponents
{
    using UnityEngine;

    public static class RectTransformExtensions
    {
        public static void SetX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
        }

        public static void SetY(this RectTransform rectTransform, float y)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
        }
    }
}

// Stand-in for UnityEngine.Events and UnityEngine.UI: events with listeners, and UI components that keep
// their values (Button, Toggle, Slider, InputField, ScrollRect, layout groups) and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        internal override void ResetClone() { base.ResetClone(); onClick = new ButtonClickedEvent(); }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();
        [SerializeField] private bool m_IsOn;
        internal override void ResetClone() { base.ResetClone(); onValueChanged = new ToggleEvent(); }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Type type { get; set; }
        /// <summary>
        /// This does nothing here, while Unity's SetNativeSize resizes the RectTransform to the
        /// sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        [SerializeField] private float m_Value;
        internal override void ResetClone() { base.ResetClone(); onValueChanged = new SliderEvent(); }

        public float value
        {
            get { return m_Value; }
            set
            {
                // The value is only clamped to minValue..maxValue here; Unity's Slider also rounds
                // it when wholeNumbers is set, and this stub has no such member.
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; private set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; private set; } = new SubmitEvent();
        public int characterLimit { get; set; }
        [SerializeField] private string m_Text = "";
        internal override void ResetClone() { base.ResetClone(); onValueChanged = new OnChangeEvent(); onEndEdit = new SubmitEvent(); }

        public string text
        {
            get { return m_Text; }
            set
            {
                // characterLimit is stored but never applied here, while Unity's InputField cuts
                // text set through this property down to the limit.
                if (m_Text == value) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string input) { m_Text = input ?? ""; }
    }

    public class ScrollRect : MonoBehaviour
    {
        /// <summary>
        /// The position is only stored here; Unity's setter moves the content to that scroll
        /// position.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// The body is empty here, while Unity's layout groups compute their children's vertical
        /// sizes in this call.
        /// </summary>
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

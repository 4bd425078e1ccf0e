using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class FillBarContextUI : ContextUI
    {
        public Image fillBar;
        public TextMeshProUGUI text;

        public void SetFill(float currentValue, float maxValue)
        {
            fillBar.fillAmount = maxValue > 0f ? Mathf.Clamp01(currentValue / maxValue) : 0f;
        }
    }
}

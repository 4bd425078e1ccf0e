/*
 * Fill bar with a cost label and one button; SetCallback clears earlier listeners so only the
 * latest callback fires.
 */
using BrataRen.MergeKingdom.UI.Context;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class HCSpeedUpContextUI : FillBarContextUI
    {
        public Button button;
        public TextMeshProUGUI costText;

        public void SetCallback(UnityAction callback)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(callback);
        }

        public void SetCost(string cost)
        {
            costText.text = cost;
        }
    }
}

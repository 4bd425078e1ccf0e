/*
 * Battle context UI that adds a shield slider to the fill-bar context UI, shown or hidden on
 * demand and filled with the current-to-max shield ratio.
 */
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Battle
{
    public class BattleContextUIController : FillBarContextUI
    {
        public BattleEffectorUIController battleEffectorUIController;
        public Slider shieldSlider;

        public void SetShieldSliderActive(bool active)
        {
            shieldSlider.gameObject.SetActive(active);
            // Hiding also resets the fill, so a later show starts empty.
            if (!active)
            {
                shieldSlider.value = 0f;
            }
        }

        public void SetShieldFill(float currentValue, float maxValue)
        {
            // The ratio is clamped to 0..1, and a max of zero or less gives 0; e.g. 30 of 120
            // gives 0.25.
            shieldSlider.value = maxValue > 0f ? Mathf.Clamp01(currentValue / maxValue) : 0f;
        }
    }
}

/*
 * Animates a slider through successive power tiers with LeanTween. The fill shows progress within
 * the current tier and the text shows overall progress, with each finished tier counted as 100%.
 * The tier list used by the private helpers comes from the last TweenValue call.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    [RequireComponent(typeof(Slider))]
    public class GramSliderComponent : MonoBehaviour
    {
        private Slider target;
        private float currPercentage;

        public Transform chestRoot;
        public TextMeshProUGUI percText;

        private float currPower;
        /// <summary>
        /// Updated on every tween step to the tier the current power falls in.
        /// </summary>
        public int currPowerIndex { get; private set; } //o,1,2
        private List<float> powerTiers; //e.g 100, 150, 200

        private LTDescr currTween;

        private Action<int> onPowerIdxChange;

        private void Awake()
        {
            target = GetComponent<Slider>();
        }

        public void TweenValue(float targetPower, float totalPower, List<float> powerTiers)
        {
            this.powerTiers = powerTiers;

            //reset tween if already exists
            if (currTween != null)
            {
                // Cancels a running tween so the new one starts from the power reached so far.
                LeanTween.cancel(currTween.uniqueId);
                currTween = null;
            }

            // The duration is 0.6 s per tier crossed, plus one step. For example, moving from tier
            // 0 to tier 2 takes 1.8 s.
            float stepDiff = Mathf.Abs(GetIdxOfPowerTier(targetPower) - GetIdxOfPowerTier(currPower));
            currTween = LeanTween.value(currPower, targetPower, (1 + stepDiff) * 0.6f).setOnUpdate(f =>
            {
                currPower = f;
                target.value = GetNormCurrPowerTier(currPower);
                currPowerIndex = GetIdxOfPowerTier(currPower);
                percText.text = GetPercentageText();
            }).setEase(LeanTweenType.easeInOutQuad);
        }
         /// <summary>
         /// Returns the first tier whose threshold is at least the value, or the last tier when the
         /// value exceeds them all. With tiers 100, 150, 200, a value of 120 gives 1 and 250 gives
         /// 2.
         /// </summary>
         private int GetIdxOfPowerTier(float val)
        {
            var power = powerTiers.Find(o => val <= o);
            var idx = powerTiers.IndexOf(power);

            return Mathf.Clamp(idx < 0 ? int.MaxValue : idx, 0, powerTiers.Count - 1);
        }

        /// <summary>
        /// Gives the fraction within the tier. For example, 120 with tiers 100 and 150 gives
        /// (120-100)/(150-100) = 0.4.
        /// </summary>
        private float GetNormCurrPowerTier(float val)
        {
            int idx = GetIdxOfPowerTier(val);
            float maxPowerVal = powerTiers[idx];
            float prevPowerVal = idx > 0 ? powerTiers[idx - 1] : 0;

            return (val - prevPowerVal) / (maxPowerVal - prevPowerVal);
        }

        /// <summary>
        /// Finished tiers count 100 each, plus the percentage within the current tier, so 120 in
        /// the example reads "140%".
        /// </summary>
        private string GetPercentageText()
        {
            var val = currPowerIndex * 100f;
            float prevPowerVal = currPowerIndex > 0 ? powerTiers[Mathf.Clamp(currPowerIndex - 1, 0, powerTiers.Count - 1)] : 0;
            val += ((currPower - prevPowerVal) / (powerTiers[currPowerIndex] - prevPowerVal)) * 100f;
            return val.ToString("##0") + "%";
        }

        public Vector3 GetChestRoot()
        {
            return chestRoot.localPosition;
        }

        public float GetSliderWidth()
        {
            RectTransform rect = target.GetComponent<RectTransform>();
            return rect.rect.width;
        }
    }
}

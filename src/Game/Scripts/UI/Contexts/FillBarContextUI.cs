/*
 * A context UI with a fill image whose amount is set at once or animated over time. The value
 * divided by the maximum is clamped to 0..1, and at most one animation runs at a time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class FillBarContextUI : ContextUI
    {
        public Image fillBar;
        public TextMeshProUGUI text;

        private Coroutine fillRoutine;

        public void SetFill(float currentValue, float maxValue)
        {
            StopFill();
            fillBar.fillAmount = GetFillAmount(currentValue, maxValue);
        }

        public void AnimateFill(float fromValue, float toValue, float maxValue, float duration, bool ignoreTimeScale = false)
        {
            StopFill();
            fillRoutine = StartCoroutine(AnimateFillRoutine(fromValue, toValue, maxValue, duration, ignoreTimeScale));
        }

        private IEnumerator AnimateFillRoutine(float fromValue, float toValue, float maxValue, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                // For example, going from 2 to 6 out of 10 over 1 second gives a fill of 0.4 at
                // the halfway point.
                fillBar.fillAmount = GetFillAmount(Mathf.Lerp(fromValue, toValue, elapsed / duration), maxValue);
                yield return null;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            // Sets the exact end value, because the loop stops before elapsed reaches duration. A
            // zero duration skips the loop and comes straight here.
            fillBar.fillAmount = GetFillAmount(toValue, maxValue);
            fillRoutine = null;
        }

        private void StopFill()
        {
            if (fillRoutine != null)
            {
                StopCoroutine(fillRoutine);
                fillRoutine = null;
            }
        }

        private float GetFillAmount(float value, float maxValue)
        {
            // A maximum of zero or less gives an empty bar instead of dividing by zero.
            return maxValue > 0f ? Mathf.Clamp01(value / maxValue) : 0f;
        }
    }
}

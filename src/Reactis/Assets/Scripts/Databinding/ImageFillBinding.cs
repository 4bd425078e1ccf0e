/*
 * Animates an Image's fillAmount toward the bound value in Update. It tints the image to lerpColor
 * when the value changes and fades back to normalColor once the fill arrives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ImageFillBinding : ComponentBinding<Image, float>
	{
		FillState state = FillState.IDLE;

		private float targetValue;
		private float fromValue;
		private float timeCount;

		[SerializeField]
		private float fillAnimationLength;

		public Color lerpColor;
		public Color normalColor;

		public enum FillState
		{
			FILLING,
			IDLE
		}

		void Update()
		{
			// timeCount runs from 0 to 1 over fillAnimationLength seconds; for example, 0.5 s adds
			// deltaTime * 2 per frame. Before any value arrives, this drives the fill to 0 and
			// goes IDLE without a fade.
			if (timeCount < 1.0f)
			{
				this.component.fillAmount = Mathf.Lerp(fromValue, targetValue, timeCount);
				timeCount += Time.deltaTime / fillAnimationLength;
			}
			else
			{
				this.component.fillAmount = targetValue;
				if (state == FillState.FILLING)
				{
					// The FILLING check makes the fade back run once per animation.
					LeanTween.value(gameObject, this.component.color, normalColor, 0.3f).setOnUpdate((Color val) =>
					{
						this.component.color = val;
					});
				}
				state = FillState.IDLE;
			}
		}

		protected override void OnValueChanged(float value)
		{
			// Check for valid values
			value = Mathf.Clamp01(value);

			// Start the animation.
			fromValue = targetValue;
			targetValue = value;
			timeCount = 0;

			if (!Mathf.Approximately(fromValue, targetValue))
			{
				LeanTween.value(gameObject, this.component.color, lerpColor, 0.3f).setOnUpdate((Color val) =>
				{
					this.component.color = val;
				});
			}

			state = FillState.FILLING;
		}
	}
}

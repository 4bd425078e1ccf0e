/*
 * Writes the bound float to a Slider, optionally tweening with LeanTween over tweenTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class SliderBinding : ComponentBinding<Slider, float>
	{
		public bool tween;
		public float tweenTime;
		private LTDescr tweenDescr;

		protected override void OnValueChanged(float value)
		{
			if (tween)
			{
				// if smaller no tween
				if (this.component.value > value)
				{
					if (tweenDescr != null) LeanTween.cancel(tweenDescr.uniqueId);
					this.component.value = value;
					return;
				}

				if (tweenDescr != null) LeanTween.cancel(tweenDescr.uniqueId);
				tweenDescr = LeanTween.value(this.component.value, value, tweenTime).setOnUpdate((float lerpValue) =>
				{
					this.component.value = lerpValue;
				});
			}
			else
				this.component.value = value;
		}
	}
}

/*
 * Sets only the x scale of the transform, using the bound float clamped to
 * minMaxValues.x..minMaxValues.y. For example, with (0, 1) a value of 1.4 gives x scale 1.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ScaleProgressBinding : ComponentBinding<Transform, float>
	{
		public Vector2 minMaxValues;

		protected override void OnValueChanged(float value)
		{
			value = Mathf.Clamp(value, minMaxValues.x, minMaxValues.y);
			this.component.localScale = new Vector3(value, this.component.localScale.y, this.component.localScale.z);
		}
	}
}

/*
 * Swaps the material of every Image under this object, inactive ones included, based on which list
 * contains the bound string. Greyscale states get a greyscale material loaded from Resources, and
 * normal states get a fresh UI/Default material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.DataBinding.UnityComponents
{
	public class GreyScaleObjectToggleBinding : BrataRen.Framework.DataBinding.UnityComponents.ComponentBinding<GameObject, string>
	{
		public List<string> greyscaleStates;
		public List<string> normalStates;

		private Material greyScaleMaterial;

		private void Awake()
		{
			greyScaleMaterial = Resources.Load<Material>("Material/Greyscale");
		}

		protected override void OnValueChanged(string value)
		{
			if (string.IsNullOrEmpty(value))
				return;

			// A value in both lists counts as greyscale, and a value in neither leaves the images
			// as they are. Null or empty is ignored.
			if (greyscaleStates.Contains(value))
			{
				SetGreyScale();
			}
			else if (normalStates.Contains(value))
			{
				SetFullColor();
			}
		}

		public void SetGreyScale()
		{
			if (greyScaleMaterial == null)
			{
				greyScaleMaterial = Resources.Load<Material>("Material/Greyscale");
			}

			var images = gameObject.GetComponentsInChildren<Image>(true);
			foreach (var image in images)
			{
				image.material = greyScaleMaterial;
			}
		}

		public void SetFullColor()
		{
			// A new Material is created on each call and shared by all images in that call.
			var mat = new Material(Shader.Find("UI/Default"));
			var images = gameObject.GetComponentsInChildren<Image>(true);
			foreach (var image in images)
			{
				image.material = mat;
			}
		}
	}
}

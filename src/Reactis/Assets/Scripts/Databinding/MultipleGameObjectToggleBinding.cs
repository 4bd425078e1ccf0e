/*
 * Sets every enableObjects entry to the bound bool and every disableObjects entry to its opposite.
 * invert swaps both, so true with invert turns enableObjects off and disableObjects on.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class MultipleGameObjectToggleBinding : ComponentBinding<GameObject, bool>
	{
		public GameObject[] enableObjects;
		public GameObject[] disableObjects;
		public bool invert;

		protected override void OnValueChanged(bool enable)
		{
			for (var i = 0; i < enableObjects.Length; i++)
				enableObjects[i].SetActive(invert ? !enable : enable);

			for (var i = 0; i < disableObjects.Length; i++)
				disableObjects[i].SetActive(invert ? enable : !enable);
		}
	}
}

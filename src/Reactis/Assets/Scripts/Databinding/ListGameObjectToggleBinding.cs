/*
 * Turns on the first N objects of enableObjects and turns off the rest, where N is the bound int
 * capped at the array length. For example, value 3 with five objects enables indexes 0 to 2, and
 * zero or a negative value disables all of them.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ListGameObjectToggleBinding : ComponentBinding<GameObject, int>
	{
		public GameObject[] enableObjects;

		protected override void OnValueChanged(int value)
		{
			// disable all objects
			for (int i = 0; i < enableObjects.Length; i++)
				enableObjects[i].SetActive(false);

			int length = value > enableObjects.Length ? enableObjects.Length : value;

			for (var i = 0; i < length; i++)
				enableObjects[i].SetActive(true);
		}
	}
}

/*
 * Sets sceneObject active to the bound bool, or to its negation when invert is set.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class GameObjectToggleBinding : ComponentBinding<GameObject, bool>
	{
		public GameObject sceneObject;
		public bool invert;

		protected override void OnValueChanged(bool enable)
		{
			sceneObject.SetActive(invert ? !enable : enable);
		}
	}
}

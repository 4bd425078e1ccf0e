using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	// switches active state of child elements in order
	public class UGUILayoutStateBinding : ComponentBinding<LayoutGroup, int>
	{
		/// <summary>
		/// For example, numEnabled 2 with 4 children shows the first two in sibling order and hides
		/// the rest. Zero or negative hides them all.
		/// </summary>
		protected override void OnValueChanged(int numEnabled)
		{
			int i = 0;
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(i < numEnabled);
				i++;
			}
		}
	}
}

/*
 * Copies the bound bool into the Toggle's isOn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ToggleBinding : ComponentBinding<Toggle, bool>
    {
		protected override void OnValueChanged(bool value)
        {
			this.component.isOn = value;
        }
    }
}

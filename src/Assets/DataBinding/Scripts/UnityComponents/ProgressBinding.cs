/*
 * Writes the bound float straight into a UI Image's fillAmount, which uses a 0 to 1 range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ProgressBinding : ComponentBinding<Image, float>
    {
        protected override void OnValueChanged(float value)
        {
            component.fillAmount = value;
        }
    }
}

/*
 * Copies the bound string into a UI Text component unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class TextBinding : ComponentBinding<Text, string>
    {
        protected override void OnValueChanged(string value)
        {
            component.text = value;
        }
    }
}

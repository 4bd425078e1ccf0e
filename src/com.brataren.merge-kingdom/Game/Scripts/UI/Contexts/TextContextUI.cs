/*
 * Context panel holding one text label, which SetText overwrites with the given string.
 */
using UnityEngine.UI;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.Core;
using TMPro;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class TextContextUI : ContextUI
    {
        public TextMeshProUGUI text;

        public void SetText(string text)
        {
            this.text.text = text;
        }
    }
}

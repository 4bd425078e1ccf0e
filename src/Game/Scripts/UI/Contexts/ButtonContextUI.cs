/*
 * A context UI with one button whose clicks report caller data and the anchor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class ButtonContextUI : ContextUI
    {
        public Button button;

        public void AddCallback(Action<object, Transform> callback, object data = null, bool removeOthers = true)
        {
            if (removeOthers)
            {
                button.onClick.RemoveAllListeners();
            }
            // anchor is read when the click happens, not when the callback is added.
            button.onClick.AddListener(() => callback(data, anchor));
        }
    }
}

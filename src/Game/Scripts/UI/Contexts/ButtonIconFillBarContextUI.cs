/*
 * A fill bar context UI that also has a button, to which AddCallback attaches click handlers.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class ButtonIconFillBarContextUI : IconFillBarContextUI
    {
        public Button button;

        public void AddCallback(UnityAction callback, bool removeOthers = false)
        {
            // Unlike ButtonContextUI, existing listeners are kept unless the caller asks for them
            // to be removed.
            if (removeOthers)
            {
                button.onClick.RemoveAllListeners();
            }
            button.onClick.AddListener(callback);
        }
    }
}

/*
 * A context UI with an upgrade button, whose listeners pile up by default, and an info button,
 * which keeps exactly one listener.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class ExpeditionBuildingContextUI : ContextUI
    {
        public Button upgradeButton;
        public Button infoButton;

        public void AddCallback(UnityAction callback, bool removeOthers = false)
        {
            if (removeOthers)
            {
                upgradeButton.onClick.RemoveAllListeners();
            }
            upgradeButton.onClick.AddListener(callback);
        }

        public void AddInfoButtonCallback(UnityAction callback)
        {
            // Clearing first means a repeated call replaces the handler rather than adding
            // another.
            infoButton.onClick.RemoveAllListeners();
            infoButton.onClick.AddListener(callback);
        }
    }
}

/*
 * A list item binding with a button whose single tap callback is set from code.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI
{
    public class KnightAttackLabel : ListItemComponentBinding
    {
        public Button assignButton;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Removing the old listeners first means only the latest callback runs, even when the item
        /// is reused.
        /// </summary>
        public void SetCallback(UnityAction callback)
        {
            assignButton.onClick.RemoveAllListeners();
            assignButton.onClick.AddListener(callback);
        }

    }
}

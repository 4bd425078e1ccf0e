/*
 * List item label for one element of a discovery chain. Its two buttons forward presses to
 * selectionCallback and unlockCallback, which the chain panel assigns after the list is built. A
 * press with no callback set does nothing. It also shows or hides a finger indicator, which starts
 * hidden from Awake.
 */
namespace BrataRen.MergeKingdom.UI
{
    using System;

    using BrataRen.Framework;
    using BrataRen.Framework.DataBinding.UnityComponents;
    using BrataRen.Framework.Services;
    using BrataRen.MergeKingdom.Data;

    using UnityEngine;
    using UnityEngine.UI;

    public class DiscoveryChainElementLabel : ListItemComponentBinding
    {
        public Button selectionButton;
        public Button unlockButton;
        /// <summary>
        /// Must be assigned, since Awake already dereferences it when hiding the indicator.
        /// </summary>
        public GameObject finger;
        public Transform particleFXPivot;

        /// <summary>
        /// Receives this label, so the handler can read the item id from its ContextPath.
        /// </summary>
        public Action<DiscoveryChainElementLabel> selectionCallback;
        public Action<DiscoveryChainElementLabel> unlockCallback;

        public void EnableFingerIndicator()
        {
            finger.SetActive(true);
        }

        public void DisableFingerIndicator()
        {
            finger.SetActive(false);
        }

        protected override void Awake()
        {
            base.Awake();
            selectionButton.onClick.AddListener(OpenObjectDetails);
            unlockButton.onClick.AddListener(UnlockObject);            
            DisableFingerIndicator();
        }

        private void OpenObjectDetails()
        {
            if (selectionCallback != null)
            {
                selectionCallback(this);
            }
        }

        private void UnlockObject()
        {
            if (unlockCallback != null)
            {
                unlockCallback(this);
            }
        }
    }
}

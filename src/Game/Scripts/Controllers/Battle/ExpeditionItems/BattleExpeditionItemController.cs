/*
 * Shows one expedition item in battle. On Start it takes the Animator on the same object and fills
 * the label from the item's uiText. PlayAnim restarts a named animation state from its beginning
 * on layer 0.
 */
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.Battle.ExpeditionItems {
    public class BattleExpeditionItemController : MonoBehaviour {
        public Image expeditionItemImage;

        public TextMeshProUGUI expeditionItemText;

        public Animator animator;

        public ExpeditionItem itemData;

        private void Start() {
            // GetComponent replaces any Animator set in the Inspector, and itemData must be
            // assigned before Start or the text line throws.
            animator = GetComponent<Animator>();

            expeditionItemText.text = itemData.uiText;
        }

        public void PlayAnim(string animId) {
            if (ReferenceEquals(animator, null))
                return;

            animator.Play(animId, 0, 0f);
        }

        public void OnExpeditionAnimIntroStart() {
        }

        public void OnExpeditionAnimIntroEnd() {
        }

        public void OnUseExpeditionAnimItemStart() {
        }

        public void OnUseExpeditionAnimItemEnd() {
        }
    }
}

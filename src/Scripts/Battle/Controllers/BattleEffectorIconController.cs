/*
 * Shows one battle effector as an icon whose fill image tracks the effector's normalized time and
 * whose label shows its stack count.
 */
using BrataRen.MergeKingdom.Battle.Effectors;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrataRen.Framework.DataBinding.Core;
namespace BrataRen.MergeKingdom.Battle
{
    public class BattleEffectorIconController : MonoBehaviour
    {
        public Image allyFill;

        public Image enemyFill;

        public Image effectorIcon;

        public TextMeshProUGUI stackLevel;

        public Effector effector;

        Image targetFill;

        /// <summary>
        /// Shows only the fill for the given side. Until Init runs, targetFill stays null and
        /// Update skips the fill.
        /// </summary>
        public void Init(Effector effector, bool fromAlly)
        {
            this.effector = effector;
            allyFill.gameObject.SetActive(false);
            enemyFill.gameObject.SetActive(false);
            targetFill = fromAlly ? allyFill : enemyFill;
            targetFill.gameObject.SetActive(true);
            SetImage();
            SetStackAmount();
        }

        public void SetImage() {
            string imagePath = effector.effectorData.effectIconPath;
            // An empty path leaves the prefab's existing sprite in place.
            if(!string.IsNullOrEmpty(imagePath)) {
                Sprite iconSprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(imagePath);
                effectorIcon.sprite = iconSprite;
            }
        }

        public void SetStackAmount() {
            // The label is shown only for a positive count.
            if (effector.GetCurrStackCount() > 0) {
                stackLevel.text = effector.GetCurrStackCount().ToString();
                stackLevel.gameObject.SetActive(true);
            }
            else {
                stackLevel.gameObject.SetActive(false);
            }
        }


        void Update()
        {
            // Refreshed every frame, so the fill and the stack label follow the effector without
            // needing events.
            if (targetFill != null)
            {
                targetFill.fillAmount = effector.GetEffectorTimeNormalized();
            }
            SetStackAmount();
        }
    }
}

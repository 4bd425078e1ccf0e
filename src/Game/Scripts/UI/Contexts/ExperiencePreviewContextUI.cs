/*
 * Shows a preview of experience gained, with a level-up or max-level icon.
 */
using TMPro;
using UnityEngine;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class ExperiencePreviewContextUI : ContextUI
    {
        public GameObject levelUpIcon;
        public GameObject maxLevelIcon;
        public TextMeshProUGUI text;

        public void Init(bool surpassLevel, bool atMaxLevel, int amount)
        {
            maxLevelIcon.SetActive(atMaxLevel);
            levelUpIcon.SetActive(surpassLevel && !atMaxLevel);
            text.gameObject.SetActive(!atMaxLevel);
            // For example, an amount of 50 reads "+50 xp", or "+50" when surpassLevel is set. The
            // text is hidden at max level.
            text.text = surpassLevel ? string.Format("+{0}", amount) : string.Format("+{0} xp", amount);
        }
    }
}

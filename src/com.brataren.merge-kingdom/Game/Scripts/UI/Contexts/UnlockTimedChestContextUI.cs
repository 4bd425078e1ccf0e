/*
 * Timed chest unlock panel: sets the name and unlock time text and publishes the loot preview to
 * the same chest.unlock.items_list keys as UnlockChestContextUI.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.MergeKingdom.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class UnlockTimedChestContextUI : ButtonContextUI
    {
        public TextMeshProUGUI objectName;
        public TextMeshProUGUI unlockTime;

		public void ShowPreview(LootPreviewDataVO previewData)
		{
            // Entries without an icon are skipped, so slot numbers stay consecutive; the comma
            // list built below covers previewSlots entries, so two shown icons yield slots 0 and
            // 1.
            int previewSlots = 0;
			for (int i = 0; i < previewData.previewIcon.Count; ++i)
			{
				if (!string.IsNullOrEmpty(previewData.previewIcon[i]))
				{
					string imagePathKey = "chest.unlock.items_list." + previewSlots + ".imagePath";
					string descriptionKey = "chest.unlock.items_list." + previewSlots + ".description";
					string amountKey = "chest.unlock.items_list." + previewSlots + ".amount";
					UIDataContext.instance.SetValue(imagePathKey, previewData.previewIcon[i]);
					UIDataContext.instance.SetValue(descriptionKey, previewData.previewDescription[i]);
					// Positive amounts show as x followed by the number, such as x5; others show
					// empty.
					UIDataContext.instance.SetValue(amountKey, previewData.previewAmount[i] > 0 ? string.Format("x{0}", previewData.previewAmount[i]) : string.Empty);
                    previewSlots++;
                }
			}
            string slotTypes = UIDataContext.BuildCommaSeparatedList("chest.unlock.items_list", previewSlots);
            UIDataContext.instance.SetValue("chest.unlock.items", slotTypes);
        }

        public void SetName(string name)
        {
            objectName.text = name;
        }

        public void SetTime(float totalTime)
        {
            unlockTime.text = MergeKingdomUtils.GetFormattedTime(totalTime);
        }
    }
}

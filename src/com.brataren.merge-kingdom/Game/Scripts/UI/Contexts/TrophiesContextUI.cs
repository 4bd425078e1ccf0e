/*
 * Fills a leaderboard member row: trophies formatted through the ceiling helper, the member's
 * name, and the online state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.DataBinding.UnityComponents;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class TrophiesContextUI : ContextUI
    {
        public GameObject onlineLabel;
        public GameObject attackLabel;
        public GameObject firstPlaceCrown;
        public TextMeshProUGUI trophiesAmount;
        public TextMeshProUGUI memberName;
        public GameObject shield;

        public void Set(float trophiesAmount, string memberName, bool online, int leaderboardRank)
        {
            this.trophiesAmount.text = MergeKingdomUtils.GetFormattedCeilingValue(trophiesAmount);
            this.memberName.text = memberName;
            onlineLabel.SetActive(online);
            // attackLabel and shield may be left unassigned; when present, attackLabel shows only
            // for offline members and shield only for online ones.
            if (attackLabel != null)
            {
                attackLabel.SetActive(!online);
            }
            // The crown appears only for rank 1.
            firstPlaceCrown.SetActive(leaderboardRank == 1);
            if (shield != null)
            {
                shield.SetActive(online);
            }
        }
    }
}

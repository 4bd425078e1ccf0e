/*
 * Extends the trophies row with a protection timer: the base Set fills trophies, name, online
 * state and crown, then the remaining time is shown as protection followed by the formatted time.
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
    public class ProtectionContextUI : TrophiesContextUI
    {
        public TextMeshProUGUI protectionTime;

        public void Set(float trophiesAmount, float currProtectionTime, string memberName, bool online, int leaderboardRank)
        {
            Set(trophiesAmount, memberName, online, leaderboardRank);
            protectionTime.text = string.Format("protection {0}", MergeKingdomUtils.GetFormattedTime(currProtectionTime));
        }
    }
}

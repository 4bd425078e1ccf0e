/*
 * Panel for a 30-day gem chest: SetTimer fills the slider with currentTime / maxTime (7.5 of 30
 * gives 0.25) and shows currentTime formatted, SetDay shows the day number, and SetRenewCallback
 * replaces any earlier button listener with the given action.
 */
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class GemChest30DayContextUI : ContextUI
    {
        public TextMeshProUGUI dayText;
        public TextMeshProUGUI timeText;
        public Slider timeSlider;
        public Button button;

        public void SetTimer(float currentTime, float maxTime)
        {
            timeSlider.value = currentTime / maxTime;
            timeText.text = MergeKingdomUtils.GetFormattedTime(currentTime);
        }

        public void SetDay(int day)
        {
            dayText.text = day.ToString();
        }

        public void SetRenewCallback(UnityAction action)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }
    }
}

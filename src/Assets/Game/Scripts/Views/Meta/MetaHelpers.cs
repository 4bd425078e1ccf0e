/*
 * Converts a remaining time in seconds into a gem cost: CalculateGemSpeedUpCostPerMinute floors to
 * whole minutes, while the other two count one extra minute block and add one gem, one of them
 * reading the per-minute rate from DataProvider by id.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Meta {

    public class MetaHelpers {

        public static int CalculateGemSpeedUpCostPerMinute(double remainingTime, float costPerMinute) {
            var timeInMin = Mathf.FloorToInt((float)remainingTime / 60f);
            var cost = Mathf.FloorToInt(costPerMinute * timeInMin);
            return cost;
        }

        public static int CalculateGemSpeedUpCost(string id, float remainingTime) {
            var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            int blocks = (int)(remainingTime / 60f) + 1;
            return (int)(dataProvider.GetHCPerMinuteCost(id) * blocks) + 1;
        }

        /// <summary>
        /// For example, 90 seconds at 2 per minute gives 2 blocks, 4 gems, plus 1 for 5.
        /// </summary>
        public static int GetTimedCost(float currentTime, float hcPerMinuteCost) {
            int minutes = (int)(currentTime / 60f) + 1;
            return (int) (hcPerMinuteCost * minutes) + 1;
        }
    }
}

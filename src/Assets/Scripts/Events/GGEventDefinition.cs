/*
 * Turns a live event record from the game backend into an in-game event definition. The
 * constructor converts the record's start and end Unix timestamps, given in seconds, to UTC times.
 * It reads the level name from the record's CustomData JSON and builds an ordered list of reward
 * tiers. It keeps the source record as well. GGEventCustomData gives JsonUtility the JSON shape to
 * parse, and GGEventRewardTier holds one computed tier.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services.GameBackend.LiveEvent;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Events
{
    public class GGEventDefinition
    {
        private DateTime eventStart;
        private DateTime eventEnd;
        private string eventName;
        private string levelId;
        private List<GGEventRewardTier> rewardTiers;
        private LiveEventRO liveEventRO;

        public GGEventDefinition(LiveEventRO liveEventRo)
        {
            // Timestamps count seconds from the Unix epoch, so a StartDateTimestamp of 86400 gives
            // midnight, 2 January 1970, UTC.
            eventStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(liveEventRo.StartDateTimestamp);
            eventEnd = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(liveEventRo.EndDateTimestamp);
            // JsonUtility fills only public fields of a [Serializable] type whose names match the
            // JSON keys, so the field must keep the exact key name level_name.
            var customData = JsonUtility.FromJson<GGEventCustomData>(liveEventRo.CustomData);
            levelId = customData.level_name;
            eventName = liveEventRo.Name;
            InitRewards(liveEventRo.RewardData);
            liveEventRO = liveEventRo;
        }

        /// <summary>
        /// Each source Tier is read as a cumulative score threshold, and pointsInTier is its
        /// distance from the previous one. For thresholds 100, 250 and 400, the tiers get levels 0,
        /// 1 and 2 and pointsInTier 100, 150 and 150. If the thresholds are not ascending,
        /// pointsInTier comes out negative. An empty tier list gives an empty rewardTiers.
        /// </summary>
        private void InitRewards(LiveEventRewardRO rewardData)
        {
            var rTiers = rewardData.Tiers;
            rewardTiers = new List<GGEventRewardTier>();
            var level = 0;
            var scoreThreshold = 0;
            foreach (var rTier in rTiers)
            {
                var pointsInTier = rTier.Tier - scoreThreshold;
                var newTier = new GGEventRewardTier(level, rTier.Tier, rTier.RewardObjectID, pointsInTier);
                rewardTiers.Add(newTier);
                level++;
                scoreThreshold = rTier.Tier;
            }
        }

        public enum EventState
        {
            Countdown,
            Live,
            Finished,
        }
    }

    [Serializable]
    public class GGEventCustomData
    {
        public string level_name;
        
    }

    public class GGEventRewardTier
    {
        public int level;
        public int scoreThreshold;
        public string rewardId;
        public int pointsInTier;

        public GGEventRewardTier(int level, int scoreThreshold, string rewardId, int pointsInTier)
        {
            this.level = level;
            this.scoreThreshold = scoreThreshold;
            this.rewardId = rewardId;
            this.pointsInTier = pointsInTier;
        }
    }
}

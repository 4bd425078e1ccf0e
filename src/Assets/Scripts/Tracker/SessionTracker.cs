/*
 * Measures play time and board health and reports them as start and endgame analytics events.
 * Initialize stores the grid controller, the cloud controller and the analytics service once.
 * Update must be called every frame by a caller; it adds real elapsed time and sends a "ping"
 * endgame event every 20 seconds without resetting anything. TrackEndGame with reset set to true
 * clears the duration and calls GameTracker.Reset, so the next report starts from zero.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using UnityEngine;

namespace BrataRen.MergeKingdom.Tracker
{
    public static class SessionTracker
    {
        public static readonly float END_GAME_PING_TIME = 20f;

        private static IAnalyticsService analytics = null;
        
        private static GridController gridController = null;

        private static CloudController cloudController = null;

        private static bool initialized = false;

        /// <summary>
        /// Unscaled seconds accumulated since the last reset. Pings do not clear it, so each ping
        /// reports the running total.
        /// </summary>
        private static float duration = 0f;

        private static float endGameRemaining = 0f;

        public static void Initialize(GridController gc, CloudController cc)
        {
            if (initialized)
                return;

            gridController = gc;
            cloudController = cc;
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();

            initialized = true;
            endGameRemaining = END_GAME_PING_TIME;
        }

        public static void Update()
        {
            // unscaledDeltaTime ignores Time.timeScale, so time still counts while gameplay is
            // slowed or frozen by scale.
            duration += Time.unscaledDeltaTime;
            endGameRemaining -= Time.unscaledDeltaTime;

            // At most one ping per frame: after a long frame the countdown restarts at 20 instead
            // of catching up on the missed pings.
            if (endGameRemaining < 0f)
            {
                TrackEndGame("ping", false);
                endGameRemaining = END_GAME_PING_TIME;
            }
        }

        public static void TrackStartGame()
        {
            // The lazy lookup lets the start event go out even before Initialize has run.
            if (analytics == null)
            {
                analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            }

            string eventName = "start";
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("type", "camp");

            analytics.TrackEvent(eventName, args);
        }

        public static void TrackEndGame(string type, bool reset)
        {
            string eventName = "endgame";
            Dictionary<string, string> args = new Dictionary<string, string>();

            args.Add("type", type);
            args.Add("duration", duration.ToString());
            args.Add("merge_count", GameTracker.mergeCount.ToString());
            // Both ratios are formatted with three decimals; for example, 2 live cells out of 3
            // counted gives "0.667".
            args.Add("heal_ratio", GetHealRatio().ToString("0.000"));
            args.Add("level_heal_ratio", GetLevelHealRatio().ToString("0.000"));

            analytics.TrackEvent(eventName, args);

            if (reset)
            {
                duration = 0f;
                GameTracker.Reset();
            }
        }

        private static float GetHealRatio()
        {
            float selected = 0f;
            float max = 1f;

            // Without a grid, max stays 1 and the ratio is 0. With a grid where every cell is
            // null, the result is 0f/0f, which is NaN.
            if (gridController != null)
            {
                max = 0f;

                for (int r = 0; r < gridController.rows; r++)
                {
                    for (int c = 0; c < gridController.columns; c++)
                    {
                        Cell cell = gridController.GetCell(r, c);
                        if (cell != null)
                        {
                            if (!cell.IsDead())
                                selected++;

                            max++;
                        }
                    }
                }
            }

            return selected / max;
        }

        private static float GetLevelHealRatio()
        {
            float selected = 0f;
            float max = 0f;

            // Unlike GetHealRatio this has no null check, so Initialize must have supplied both
            // controllers. Cells covered by a cloud entity are left out of both counts.
            for (int r = 0; r < gridController.rows; r++)
            {
                for (int c = 0; c < gridController.columns; c++)
                {
                    Cell cell = gridController.GetCell(r, c);

                    bool cloudIsAtCell = cloudController.GetCloudEntityAt(r, c) != null;

                    if (cell != null && !cloudIsAtCell)
                    {
                        if (!cell.IsDead())
                            selected++;

                        max++;
                    }
                }
            }

            return selected / max;
        }

    }
}

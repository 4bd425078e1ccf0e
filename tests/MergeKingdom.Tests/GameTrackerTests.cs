/*
 * Checks that merges reported to GameTracker are counted for the session and sent to the analytics
 * service as "merge" events. A recording adapter keeps each event in call order. The adapter is
 * registered before Reset, so counting starts from zero with the recorder already in place.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.MergeKingdom.Tracker;
using Xunit;

namespace MergeKingdom.Tests
{
    public class GameTrackerTests
    {
        /// <summary>
        /// Fake analytics backend: TrackEvent keeps each event name with its parameter dictionary
        /// in call order, and TrackRevenue does nothing.
        /// </summary>
        private class RecordingAdapter : IAnalyticsAdapter
        {
            public readonly List<KeyValuePair<string, Dictionary<string, string>>> events = new List<KeyValuePair<string, Dictionary<string, string>>>();

            public string Id { get { return "Recording"; } }

            public void TrackEvent(string eventName, Dictionary<string, string> parameters)
            {
                events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, parameters));
            }

            public void TrackRevenue(int amount, Dictionary<string, string> parameters)
            {
            }
        }

        [Fact]
        public void MergesAreCountedForTheSessionUntilReset()
        {
            GameRun.Start("DraneDexMain");
            var adapter = new RecordingAdapter();
            ServiceLocator.Instance.AddService<IAnalyticsService>(new AnalyticsService(adapter));
            // Reset runs after registration because mergeCount is static and would otherwise carry
            // a total left by an earlier test in the same process.
            GameTracker.Reset();

            GameTracker.TrackMerge("PINE_TREE", "pine_tree_1", 1, 3);
            GameTracker.TrackMerge("PINE_TREE", "pine_tree_2", 2, 5);

            Assert.Equal(2, GameTracker.mergeCount);
            // Index 1 holds the second merge's event: merge_count is the running total 2 and
            // merge_size is that call's last argument 5, both as strings.
            Assert.Equal("merge", adapter.events[1].Key);
            Assert.Equal("2", adapter.events[1].Value["merge_count"]);
            Assert.Equal("5", adapter.events[1].Value["merge_size"]);

            GameTracker.Reset();
            Assert.Equal(0, GameTracker.mergeCount);
        }
    }
}

/*
 * Sends tutorial progress to analytics as a "tutorial_funnel" event whose payload holds the
 * tutorial id and step number. Initialize must run before Track, because Track uses the stored
 * service without resolving it.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Tracker
{
    public static class TutorialTracker
    {
        static IAnalyticsService analytics = null;
        static bool initialized = false;

        public static void Initialize() 
        {
            if (initialized)
                return;

            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            initialized = true;
        }

        public static void Track(string id, int stepIndex) 
        {
            string eventName = "tutorial_funnel";
            Dictionary<string, string> payload = new Dictionary<string, string>();
            payload.Add("type", id);
            payload.Add("step", stepIndex.ToString());
            // Step 2 of a tutorial arrives as type set to the id and step set to "2".
            analytics.TrackEvent(eventName, payload);
        }
    }
}

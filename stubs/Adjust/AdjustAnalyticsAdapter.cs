// Stand-in for the Adjust analytics SDK behind its adapter (id "Adjust"): prints each event it is sent.
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Services.Analytics;

namespace com.adjust.sdk
{
    public class AdjustAnalyticsAdapter : IAnalyticsAdapter
    {
        public string Id { get { return "Adjust"; } }

        public void TrackEvent(string eventName, Dictionary<string, string> parameters)
        {
            UnityEngine.Debug.Log("[Adjust] event " + eventName + Format(parameters));
        }

        public void TrackRevenue(int amount, Dictionary<string, string> parameters)
        {
            UnityEngine.Debug.Log("[Adjust] revenue " + amount + Format(parameters));
        }

        private static string Format(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0) return "";
            return " {" + string.Join(", ", parameters.Select(pair => pair.Key + "=" + pair.Value)) + "}";
        }
    }
}

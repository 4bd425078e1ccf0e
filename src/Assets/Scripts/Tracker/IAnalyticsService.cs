/*
 * Tracking entry points; parameters may be omitted for events.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Analytics
{
    public interface IAnalyticsService
    {
        void TrackEvent(string eventName, Dictionary<string, string> parameters = null);
        void TrackRevenue(int amount, Dictionary<string, string> parameters);
    }
}

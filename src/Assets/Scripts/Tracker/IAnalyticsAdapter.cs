/*
 * One analytics backend, found by Id through GetImplementationById.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Analytics
{
    public interface IAnalyticsAdapter
    {
        string Id { get; }
        void TrackEvent(string eventName, Dictionary<string, string> parameters);
        void TrackRevenue(int amount, Dictionary<string, string> parameters);
    }
}

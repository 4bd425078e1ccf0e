/*
 * Sends a "ui" analytics event carrying the type and screen strings each time the Button on the
 * same GameObject is clicked. The analytics service is fetched once and shared by every instance
 * through a static field. The click listener is added in Start, so clicks before Start are not
 * reported.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Tracker
{
    /// <summary>
    /// Track ui analytics of the button
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonTracker : MonoBehaviour
    {

        private static IAnalyticsService analytics;
        private Button button;

        public string type;
        public string screen;

        void Start()
        {
            if(analytics == null)
                analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();

            button = GetComponent<Button>();

            button.onClick.AddListener(Track);
        }

        void Track()
        {
            string eventText = "ui";

            var parameters = new Dictionary<string, string>();
            parameters.Add("type", type);
            parameters.Add("screen", screen);

            analytics.TrackEvent(eventText, parameters);
        }
    }
}

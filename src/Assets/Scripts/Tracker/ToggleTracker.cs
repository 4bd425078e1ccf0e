/*
 * Sends a "ui" analytics event with the inspector-set type and screen each time the attached
 * Toggle turns on; turning it off sends nothing.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Tracker
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleTracker : MonoBehaviour
    {
        /// <summary>
        /// Static, so the first instance to run Start fetches the service and every later instance
        /// reuses it.
        /// </summary>
        private static IAnalyticsService analytics = null;

        public string type;

        public string screen;

        private Toggle toggle;

        void Start()
        {
            if (analytics == null)
            {
                analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            }

            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(SendEventIfActive);
        }

        void SendEventIfActive(bool state)
        {
            if (state)
            {
                string eventName = "ui";
                Dictionary<string, string> args = new Dictionary<string, string>();
                args.Add("type", type);
                args.Add("screen", screen);

                analytics.TrackEvent(eventName, args);
            }
        }

    }
}

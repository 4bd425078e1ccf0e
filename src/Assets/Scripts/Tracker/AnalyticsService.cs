/*
 * Sends each event and revenue call to every adapter, in the order passed to the constructor.
 * WithContext builds one payload per call and hands the same dictionary to all adapters. That
 * payload starts as a copy of the caller's parameters. It then gains a value from each registered
 * context getter, but only for keys the caller didn't set. Destroy clears the getters but keeps
 * the adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataRen.Framework.Services.Analytics
{
    public class AnalyticsService : IService, IAnalyticsService
    {
        private readonly List<IAnalyticsAdapter> implementations;
        /// <summary>
        /// Getters run at each tracking call, not when they are registered, so every event carries
        /// the current values.
        /// </summary>
        private readonly Dictionary<string, Func<string>> contextConfig = new Dictionary<string, Func<string>>();

        public AnalyticsService(params IAnalyticsAdapter[] implementations)
        {
            this.implementations = implementations.ToList();
        }

        public void Awake()
        {
        }

        public void Start()
        {
        }

        public void Destroy()
        {
            contextConfig.Clear();
        }

        public void AddConfigFromContext(string key, Func<string> getter)
        {
            // Registering a key again replaces its earlier getter.
            contextConfig[key] = getter;
        }

        public IAnalyticsAdapter GetImplementationById(string id)
        {
            // First adapter with this Id, or null when none matches.
            return implementations.FirstOrDefault(implementation => implementation.Id == id);
        }

        public void TrackEvent(string eventName, Dictionary<string, string> parameters = null)
        {
            Dictionary<string, string> payload = WithContext(parameters);
            foreach (var implementation in implementations)
            {
                implementation.TrackEvent(eventName, payload);
            }
        }

        public void TrackRevenue(int amount, Dictionary<string, string> parameters)
        {
            Dictionary<string, string> payload = WithContext(parameters);
            foreach (var implementation in implementations)
            {
                implementation.TrackRevenue(amount, payload);
            }
        }

        private Dictionary<string, string> WithContext(Dictionary<string, string> parameters)
        {
            // The copy leaves the caller's dictionary unchanged; null parameters give an empty
            // payload.
            var payload = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
            foreach (var config in contextConfig)
            {
                // Caller values win: with parameters {"level":"3"} and a "level" getter, the
                // payload keeps "3".
                if (payload.ContainsKey(config.Key))
                    continue;
                try
                {
                    payload[config.Key] = config.Value();
                }
                catch (Exception)
                {
                    // A throwing getter leaves its key with a null value, so the event is still
                    // sent.
                    payload[config.Key] = null;
                }
            }
            return payload;
        }
    }
}

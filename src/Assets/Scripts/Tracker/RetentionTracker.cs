/*
 * Sends day-7 and day-30 retention events, each at most once per install, by comparing persisted
 * UTC timestamps. The constructor stores the install date on first launch. OnPause saves the pause
 * time, and OnResume runs TrackRetention only when at least five minutes have passed since that
 * pause, then clears the stored pause time. Dates are serialized with Json.NET and stored as
 * strings, and a saved flag for each day stops repeat events.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class RetentionTracker
    {
        /// <summary>
        /// The numbers of days since install that get an event; each number also forms its flag key
        /// and its event name.
        /// </summary>
        private static int[] TRACKED_DAYS = new int[]{ 7 , 30 };
        /// <summary>
        /// Seconds the app must stay paused (300 seconds is 5 minutes) before a resume counts as a
        /// new session.
        /// </summary>
        private const int SESSION_EXPIRE_DURATION = 300;

        private const string INSTALL_DATE_KEY = "install_date_key";
        private const string PAUSE_DATE_KEY = "pause_date_key";

        private readonly IPersistencyService _persistance;
        private readonly IAnalyticsAdapter _analytics;

        public RetentionTracker(IPersistencyService persistance, IAnalyticsAdapter analytics)
        {
            _persistance = persistance;
            _analytics = analytics;

            if(IsFirstLaunch())
            {
                WriteInstallDate(DateTime.UtcNow);
            }
        }

        public void OnPause()
        {
            Debug.Log("[RETEN] OnPause");
            WritePauseDate(DateTime.UtcNow);
        }

        public void OnResume()
        {
            Debug.Log("[RETEN] OnResume");
            DateTime? pauseDate = ReadPauseDate();

            if(!pauseDate.HasValue) return;
            Debug.Log("[RETEN] HasValue");
            DateTime resumeDate = DateTime.UtcNow;
            // Example: a resume 299 s after the pause sends nothing, while a resume exactly 300 s
            // after it passes, because the test is >=.
            if(HasSecondsPassed(pauseDate.Value, resumeDate, SESSION_EXPIRE_DURATION))
            {
                TrackRetention();
            }

            // Reached on both the short-pause and the long-pause path, so a stored timestamp never
            // carries over into the next resume.
            DeletePauseDate();
        }

        private void TrackRetention()
        {
            DateTime installDate = ReadInstallDate();
            DateTime dateNow = DateTime.UtcNow;

            foreach (int day in TRACKED_DAYS)
            {
                // The event is sent before its flag is saved, so if sending throws, the flag stays
                // false and a later resume tries again. Example: an install 10 days old sends
                // Day_7_Retention once; day 30 waits until 2,592,000 s have passed.
                if (HasDaysPassed(installDate, dateNow, day) && !HasSentEventForDay(day))
                {
                    SendDayRetentionEvent(day);
                    SaveDayEventSentKey(day);
                    Debug.Log("[RETEN] DAY " + day + "!!");
                }
            }
        }

        private bool IsFirstLaunch()
        {
            return !_persistance.HasKey(INSTALL_DATE_KEY);
        }

        private DateTime ReadInstallDate()
        {
            return JsonConvert.DeserializeObject<DateTime>(_persistance.GetString(INSTALL_DATE_KEY, string.Empty));
        }

        private void WriteInstallDate(DateTime date)
        {
            Debug.Log("[RETEN] " + JsonConvert.SerializeObject(date));
            _persistance.SetString(INSTALL_DATE_KEY, JsonConvert.SerializeObject(date), true);
        }

        private bool HasDaysPassed(DateTime fromDate, DateTime toDate, int days)
        {
            return HasSecondsPassed(fromDate, toDate, FromDaysToSeconds(days));
        }

        private bool HasSecondsPassed(DateTime fromDate, DateTime toDate, double seconds)
        {
            var difference = toDate - fromDate;
            return difference.TotalSeconds >= seconds;
        }

        private bool HasSentEventForDay(int day)
        {
            return _persistance.GetBool(GetPersistanceKeyForDay(day), false);
        }

        private string GetPersistanceKeyForDay(int day)
        {
            return "retention_day_" + day + "_key";
        }

        private void SendDayRetentionEvent(int day)
        {
            _analytics.TrackEvent(GetEventNameForDay(day), null);
        }

        private void SaveDayEventSentKey(int day)
        {
            _persistance.SetBool(GetPersistanceKeyForDay(day), true, true);
        }

        private string GetEventNameForDay(int day)
        {
            return "Day_" + day + "_Retention";
        }

        private double FromDaysToSeconds(int days)
        {
            // Integer arithmetic: 7 gives 604,800 and 30 gives 2,592,000, both well within int
            // range, and the result is widened to double.
            return days * 24 * 60 * 60;
        }

        private void DeletePauseDate()
        {
            _persistance.Remove(PAUSE_DATE_KEY);
        }

        private void WritePauseDate(DateTime pauseDate)
        {
            _persistance.SetString(PAUSE_DATE_KEY, JsonConvert.SerializeObject(pauseDate), true);
        }

        private DateTime? ReadPauseDate()
        {
            if(!_persistance.HasKey(PAUSE_DATE_KEY)) return null;

            // The HasKey check above makes a missing key return null instead of deserializing an
            // empty string.
            return JsonConvert.DeserializeObject<DateTime>(_persistance.GetString(PAUSE_DATE_KEY, string.Empty));
        }
    }
}

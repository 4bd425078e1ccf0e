/*
 * Unity component that owns a RetentionTracker and forwards application pause, resume and quit to
 * it. Start builds the tracker from the persistency service and the analytics adapter registered
 * as "Adjust", and keeps this object alive across scene loads.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class RetentionBehaviour : MonoBehaviour
    {
        private RetentionTracker _retentionTracker;
        private IAnalyticsService _analytics;

        private void Start()
        {
            _retentionTracker = new RetentionTracker(
                ServiceLocator.Instance.GetService<IPersistencyService>(),
                GetAdjust());

            DontDestroyOnLoad(gameObject);
        }
        
        private void OnApplicationPause(bool isPaused)
        {
            // Pause callbacks that arrive before Start has built the tracker are ignored.
            if(_retentionTracker == null) return;

            if(isPaused)
            {
                _retentionTracker.OnPause();
            }
            else
            {
                _retentionTracker.OnResume();
            }
        }

        private void OnApplicationQuit()
        {
            _retentionTracker.OnPause();
        }

        private IAnalyticsAdapter GetAdjust()
        {
            // A direct cast, so the registered service must be the concrete AnalyticsService. If
            // the lookup returns null, this method returns null.
            var analytics = (AnalyticsService)ServiceLocator.Instance.GetService<IAnalyticsService>();
            if(analytics == null) return null;

            return analytics.GetImplementationById("Adjust");
        }
    }
}

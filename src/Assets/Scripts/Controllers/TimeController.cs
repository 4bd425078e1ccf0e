/*
 * When UnscaledTime is set, time and deltaTime return Unity's unscaled values, so they ignore
 * Time.timeScale.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {
    public static class TimeController {
        public static bool UnscaledTime { get; set; } = false;
        public static float time {
            get {
                return UnscaledTime ? Time.unscaledTime : Time.time;
            }
        }
        public static float deltaTime {
            get {
                return UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            }
        }
    }
}

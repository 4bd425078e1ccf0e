/*
 * Smooths frame time with an exponential moving average that gives the newest frame 10% weight,
 * and publishes its inverse as a static fps.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.FPS
{
    public class FramePerSecond
    {
        private float deltaTime = 0.0f;
        public static float fps { get; private set; }
        
        public void Update()
        {
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
            fps = 1.0f / deltaTime;
        }
    }
}

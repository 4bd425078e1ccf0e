/*
 * Plain data holder, with public fields and no methods, for an experience value and its animation
 * settings.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class BindingExperienceData
    {
        // Public variables
        public float currentValue;
        public bool tween;
        public bool levelUp;
        public float animationTime;
        public int gainedExperience;
    }
}

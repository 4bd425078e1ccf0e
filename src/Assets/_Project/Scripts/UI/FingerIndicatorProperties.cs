/*
 * Plain fields for a finger indicator: position, rotation, movement amount and animation length.
 */
namespace BrataRen.Framework.Tutorial
{
    using UnityEngine;

    public class FingerIndicatorProperties
    {
        public Vector2 position;
        public float rotation;
        public float movementAmount;
        public float animationLength;
    }
}

/*
 * Spins this object in local space at a separate speed per axis, in degrees per second, scaled by
 * frame time.
 */
using UnityEngine;

namespace BrataRen.DungeonRaiders
{
    public class RotateXYZ : MonoBehaviour
    {

        [SerializeField] private float RotationSpeedX;
        [SerializeField] private float RotationSpeedY;
        [SerializeField] private float RotationSpeedZ;

        private Vector3 rotationVector;
        void Start()
        {
            // The speeds are combined once in Start, so changing them in the inspector at runtime
            // has no effect.
            rotationVector = new Vector3(RotationSpeedX, RotationSpeedY, RotationSpeedZ);
        }

        void Update()
        {
            transform.Rotate(rotationVector * Time.deltaTime);
        }
    }
}

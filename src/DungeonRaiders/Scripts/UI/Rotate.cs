/*
 * Spins this object about its local Z axis at RotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

namespace BrataRen.DungeonRaiders
{
    public class Rotate : MonoBehaviour
    {

        [SerializeField] private float RotationSpeed;

        void Update()
        {
            transform.Rotate(Vector3.forward * RotationSpeed * Time.deltaTime);
        }
    }
}

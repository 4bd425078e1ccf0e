/*
 * Keeps this Canvas's worldCamera set to whichever camera the static
 * CameraContainerController.OnCameraChange event reports. It subscribes in Awake and unsubscribes
 * in OnDestroy so the static event holds no handler for a destroyed object. Until the first event
 * fires, the canvas keeps its original camera.
 */
using BrataRen.MergeKingdom.Controllers;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    [RequireComponent(typeof(Canvas))]
    public class SetCanvasCamera : MonoBehaviour
    {
        private Canvas canvas;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            CameraContainerController.OnCameraChange += SetCamera;
        }

        private void OnDestroy()
        {
            CameraContainerController.OnCameraChange -= SetCamera;
        }

        void SetCamera(Camera camera)
        {
            canvas.worldCamera = camera;
        }
    }
}

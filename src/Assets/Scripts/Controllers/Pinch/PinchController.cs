/*
 * Turns two-finger pinches into camera zoom and pan. Initialize reads the zoom limits and speeds
 * from "game_config" and applies the initial zoom. Pinch changes the zoom by the frame's change in
 * finger distance, clamped to the limits, and pans toward the pinch midpoint while the zoom is
 * changing. Execute clears the cached midpoint whenever no pinch is active, so each pinch computes
 * its own.
 */
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class PinchController : PinchHandler, IInitializeSystem, IExecuteSystem
	{
		DataProvider dataProvider;

		float currentCameraZoom;
		float minCameraZoom;
		float maxCameraZoom;
		float zoomSpeed;

		float previousCameraZoom;
		float zoomMoveSpeed;
		
		CameraContainerController cameraContainerController;
		Vector3? moveTo;

		public PinchController(CameraContainerController cameraContainerController)
		{
			this.cameraContainerController = cameraContainerController;
		}
		
		public void Initialize()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			GameConfig config = dataProvider.GetData<GameConfig>("game_config");
			
			currentCameraZoom = config.initCameraZoom;
			minCameraZoom = config.minCameraZoom;
			maxCameraZoom = config.maxCameraZoom;
			zoomSpeed = config.zoomSpeed;

			previousCameraZoom = currentCameraZoom;
			zoomMoveSpeed = config.zoomMoveSpeed;
			
			
			cameraContainerController.activeController.SetZoom(currentCameraZoom);
		}

		public void Execute()
		{
			if (GestureController.IsPinching() == false)
			{
				moveTo = null;
			}
		}

		public bool Pinch(Vector2 firstTouchPos, Vector2 secondTouchPos)
		{
			CameraController cam = cameraContainerController.activeController;
			
			// Touches are read straight from Input, and the two position parameters are not used.
			Touch firstTouch = Input.GetTouch(0);
			Touch secondTouch = Input.GetTouch(1);

			Vector2 previousTouchPos = firstTouch.position - firstTouch.deltaPosition;
			Vector2 previousSecondTouchPos = secondTouch.position - secondTouch.deltaPosition;

			float previousTouchMagnitude = (previousTouchPos - previousSecondTouchPos).magnitude;
			float currentTouchMagnitude = (firstTouch.position - secondTouch.position).magnitude;

			// Spreading the fingers makes amount negative and lowers the zoom value: previous 200,
			// current 220, zoomSpeed 0.5 and deltaTime 0.02 give -0.2.
			float amount = (previousTouchMagnitude - currentTouchMagnitude) * zoomSpeed * Time.deltaTime;
			if (Mathf.Abs(amount) > Mathf.Epsilon)
			{
				currentCameraZoom += amount;
				currentCameraZoom = Mathf.Clamp(currentCameraZoom, minCameraZoom, maxCameraZoom);
			
				cam.SetZoom(currentCameraZoom);
				
			
				if (Mathf.Abs(currentCameraZoom - previousCameraZoom) > Mathf.Epsilon)
				{
					
					// The pinch midpoint, taken as an offset from LookAtPosition, is fixed on the
					// first zooming frame of each pinch.
					if (moveTo == null)
					{
						Vector3 worldPos1 = cam.Camera.ScreenToWorldPoint(firstTouch.position) - cam.LookAtPosition;
						Vector3 worldPos2 = cam.Camera.ScreenToWorldPoint(secondTouch.position) - cam.LookAtPosition;
						moveTo = (worldPos1 + worldPos2) / 2;
					}

					if (Vector3.Distance(cam.LookAtPosition, moveTo.Value) > 1.0f)
					{
						// Moves along the midpoint's direction scaled by -amount. Pinching out
						// (negative amount) moves toward the midpoint, and pinching in moves away
						// from it.
						cam.LookAtPosition +=  moveTo.Value.normalized * -1 * amount * zoomMoveSpeed;
					}
				}
				// Updated only on frames where the zoom amount was not negligible.
				previousCameraZoom = currentCameraZoom;
			}
			
			// Always returns false.
			return false;
		}
	}
}

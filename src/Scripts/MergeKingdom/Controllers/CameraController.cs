/*
 * Eases an orthographic camera toward a look-at point each LateUpdate and clamps both that point
 * and the camera to the Boundaries rect. It then shifts parallax layers by how far the camera
 * moved since the last frame. Lock or freeze blocks new look-at targets, and freeze also stops
 * movement and zoom. Init must run first, because it caches the Camera and the start position used
 * by parallax.
 */
using UnityEngine;


namespace BrataRen.MergeKingdom.Controllers
{
	[RequireComponent(typeof(Camera))]
	public class CameraController : MonoBehaviour
	{
		public bool freeze = false;
		public string activeSystemId;
		public Rect Boundaries;
		public float lerpAmount = 0f;
		public ParallaxLayer[] ParallaxLayers;
		private Vector3? lookAt = null;
		private Camera camera;
		private Vector3 previousPos;

		/// <summary>
		/// Returns the camera's own position when no target is set; writes are dropped while locked
		/// or frozen.
		/// </summary>
		public Vector3 LookAtPosition 
		{
			get
			{
				return lookAt != null ? (Vector3)lookAt : transform.position;
			}
			set
			{
				if(!isLocked && !freeze)
				{
					lookAt = value;
				}
			}
		}

		public bool isLocked { get; private set; }

		public Camera Camera
		{
			get {return camera;}
		}

		public void Lock()
		{
			isLocked = true;
		}

		public void Unlock()
		{
			isLocked = false;
		}

		public void Init()
		{
			camera = GetComponent<Camera>();
			previousPos = transform.position;
			InitParallaxLayers();
		}

		private void LateUpdate()
		{
			UpdateCameraPosition();
			ContainCameraWithinBoundaries();
			DrawBoundaries();
		}

		public void Stop()
		{
			lookAt = null;
		}

		public void LerpZoom(float target, float duration = 0.5f)
		{
			if (!freeze)
			{
				float target1 = target;
				float prev = camera.orthographicSize;
				// Cancels any tween already running on the camera object so two zooms do not
				// compete. Ignoring time scale keeps the zoom running while the game is paused.
				LeanTween.cancel(camera.gameObject);

				LeanTween.value(camera.gameObject, prev, target1, duration).setIgnoreTimeScale(true).setOnUpdate(
					(float current) =>
					{
						camera.orthographicSize = current;
					}
				);
			}
		}

		public void SetZoom(float target)
		{
			if(!freeze)
			{
				camera.orthographicSize = target;
			}
		}

		private void UpdateCameraPosition()
		{
			if(lookAt!=null && !freeze)
			{
				Vector3 lookAtTemp = (Vector3)lookAt;
				lookAtTemp.z = transform.position.z;
				// Moves by unscaledDeltaTime times lerpAmount of the remaining distance. At 0.016
				// s and 5 that is 8% per frame, and a lerpAmount of 0 leaves the camera still.
				transform.position = Vector3.Lerp(transform.position, lookAtTemp, Time.unscaledDeltaTime * lerpAmount);
			}
		}

		private void ContainCameraWithinBoundaries()
		{
			if (lookAt!=null && !freeze)
			{
				Vector3 lookAtTemp = (Vector3)lookAt;
				// Clamps to [x, x + width] and [y, y + height]. With x -10 and width 20, a target
				// x of 15 becomes 10. Both the target and the current position are clamped.
				lookAtTemp.x = Mathf.Clamp(lookAtTemp.x, Boundaries.x, Boundaries.x + Boundaries.width);
				lookAtTemp.y = Mathf.Clamp(lookAtTemp.y, Boundaries.y, Boundaries.y + Boundaries.height);
				lookAt = lookAtTemp;

				lookAtTemp = transform.position;
				lookAtTemp.x = Mathf.Clamp(lookAtTemp.x, Boundaries.x, Boundaries.x + Boundaries.width);
				lookAtTemp.y = Mathf.Clamp(lookAtTemp.y, Boundaries.y, Boundaries.y + Boundaries.height);
				transform.position = lookAtTemp;
			}

			// Runs even when frozen or without a target. previousPos is updated after it so the
			// next frame measures only its own movement.
			UpdateParallax();
			previousPos = transform.position;
		}

		private void DrawBoundaries()
		{
		}

		private void InitParallaxLayers()
		{
			for(int i = 0; i < ParallaxLayers.Length; i++)
			{
				ParallaxLayers[i].offset = ParallaxLayers[i].Layer.position - transform.position;
			}
		}

		private void UpdateParallax()
		{
			for(int i = 0; i < ParallaxLayers.Length; i++)
			{
				// Each layer moves by the camera's frame delta scaled by parallaxValue, so a 2
				// unit camera move with 0.5 shifts the layer 1 unit. Disabled axes are then zeroed
				// and inverted axes flipped.
				Vector3 moveValue = (transform.position - previousPos) * ParallaxLayers[i].parallaxValue;
				moveValue.z = 0;

				if(! ParallaxLayers[i].Vertical)
				{
					moveValue.y = 0;
				}

				if(! ParallaxLayers[i].Horizontal)
				{
					moveValue.x = 0;
				}

				if(ParallaxLayers[i].InvertVertical)
				{
					moveValue.y = moveValue.y * -1;
				}

				if(ParallaxLayers[i].InvertHorizontal)
				{
					moveValue.x = moveValue.x * -1;
				}

				ParallaxLayers[i].Layer.transform.position += moveValue;
			}
		}
	}

	[System.Serializable]
	public class ParallaxLayer
	{
		public Transform Layer;
		public float parallaxValue;
		[HideInInspector]
		public Vector3 offset;
		public bool Vertical;
		public bool Horizontal;
		public bool InvertVertical;
		public bool InvertHorizontal;
	}
}

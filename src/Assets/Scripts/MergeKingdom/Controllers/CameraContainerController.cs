/*
 * Keeps one camera active for each game system. On every SystemsAdapter system change it disables
 * and untags all listed cameras, then enables the first whose activeSystemId equals the new id. It
 * tags that camera MainCamera, stores it as activeController and raises OnCameraChange with it.
 * Awake initialises every controller before subscribing, and OnDestroy unsubscribes from the
 * static event.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class CameraContainerController : MonoBehaviour
	{
		public delegate void ChangeCamera(Camera camera);
		public static event ChangeCamera OnCameraChange;

		public CameraController[] cameraControllers;

		public CameraController activeController{get; private set;}

		private void Awake()
		{
			foreach(var c in cameraControllers)
			{
				c.Init();
			}

			SystemsAdapter.OnSystemChange += ActivateCamera;
		}

		private void OnDestroy()
		{
			SystemsAdapter.OnSystemChange -= ActivateCamera;
		}

		private void ActivateCamera(string activeSystemId)
		{
			// Because everything is cleared first, when no controller matches, every camera stays
			// disabled, activeController keeps its previous value and no event fires.
			DisableAllCameraControllers();
			
			foreach(var c in cameraControllers)
			{
				if(string.Equals(c.activeSystemId, activeSystemId))
				{
					c.gameObject.SetActive(true);
					c.Camera.tag = "MainCamera";
					activeController = c;

					if(OnCameraChange!=null)
					{
						OnCameraChange(activeController.Camera);
					}
					break;
				}
			}
		}

		private void DisableAllCameraControllers()
		{
			foreach(var c in cameraControllers)
			{
				c.Camera.tag = "Untagged";
				c.gameObject.SetActive(false);
			}
		}
	}
}

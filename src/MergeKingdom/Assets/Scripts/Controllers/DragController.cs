/*
 * Handles drag gestures. When an entity is dragged, its sprites are raised to the "AboveUI"
 * sorting layer at the start and it follows the pointer on every Drag call. At the end its layers
 * are restored and a drop animation plays. When nothing is dragged, the camera pans instead.
 * previousTouchPos links successive calls so the pan moves by the frame-to-frame pointer delta.
 */
namespace BrataRen.MergeKingdom.Controllers {

	using UnityEngine;
	using BrataRen.MergeKingdom.Data;
	using BrataRen.Framework.Services;
    using BrataRen.MergeKingdom.Rendering;
    using BrataRen.MergeKingdom.Controllers.Grid;
    using System.Collections.Generic;

	public class DraggingController : DragHandler
	{
        private CameraContainerController cameraContainerController;
		private Vector3 previousTouchPos;
        private string sortingLayerName;

        public DraggingController( CameraContainerController cameraContainerController )
        {
            this.cameraContainerController = cameraContainerController;
        }
		
        /// <summary>
        /// The cache is keyed by renderer. Each StartDrag overwrites a renderer's entry, and
        /// entries are not removed after the drag ends.
        /// </summary>
        private Dictionary<SpriteRenderer, string> sortLayerCache = new Dictionary<SpriteRenderer, string>();

		public bool StartDrag( Vector2 touchPos, Entitas.Entity dragged )
		{
			previousTouchPos = touchPos;
            if (dragged != null && dragged.hasView && dragged.view.renderers != null)
            {
                foreach (SpriteRenderer spriteRenderer in dragged.view.renderers)
                {
                    // The original layer is cached before it is overwritten, so EndDrag can put it
                    // back.
                    sortLayerCache[spriteRenderer] = spriteRenderer.sortingLayerName;
                    spriteRenderer.sortingLayerName = "AboveUI";

                }

            }

            return false;
		}
		
		public bool EndDrag( Vector2 touchPos, Entitas.Entity dragged )
        {
            if (dragged != null && dragged.hasView)
            {
                if (dragged.hasView && dragged.view.renderers != null)
                {
                    foreach (SpriteRenderer spriteRenderer in dragged.view.renderers)
                    {
                        // A renderer with no cached layer falls back to "ObjectLayer".
                        spriteRenderer.sortingLayerName = sortLayerCache.ContainsKey(spriteRenderer) ? sortLayerCache[spriteRenderer] : "ObjectLayer";
                    }
                }
                sortingLayerName = string.Empty;
                if (dragged.hasView)
                {
                    ObjectViewController objectViewController = dragged.viewObject.GetComponent<ObjectViewController>();
                    if (objectViewController != null)
                    {   //trigger dropping animation
                        objectViewController.Drop();
                    }
                }
            }

			return false;
		}
		
		public bool Drag( Vector2 touchPos, Entitas.Entity dragged )
		{
            if (dragged != null) PositionOnGrid(dragged, touchPos);
            else DragCamera(touchPos);
			
			// The pointer is stored after each call, so the next camera delta is measured from
			// this frame.
			previousTouchPos = touchPos;
			
			return false;
		}

        /// <summary>
        /// translates the screenPosition(x,y) to world coordinates and moves the entity there (minus the drag anchor offset)
        /// </summary>
        public void PositionOnGrid(Entitas.Entity entity, Vector2 touchPos)
        {
            if (entity.hasView)
            {
                ObjectViewController viewController = entity.viewObject.GetComponent<ObjectViewController>();

                // position new position
                Vector3 worldPos = Camera.main.ScreenToWorldPoint(touchPos);
                // The z is set one unit past the camera's z, whatever depth ScreenToWorldPoint
                // produced.
                worldPos.z = Camera.main.transform.position.z + 1;
                // The drag anchor's local offset is subtracted so the anchor point, not the pivot,
                // sits under the pointer. With the pointer at (2, 3) and the anchor at (0, 0.5),
                // the entity is placed at (2, 2.5).
                if (viewController != null && viewController.dragAnchor != null)
                    worldPos = worldPos - viewController.dragAnchor.localPosition;

				entity.SetPosition(worldPos);
				entity.FlatZCoordinate();
				
                //if we find a viewcontroller , send the pickedUp action for a pickedup animation
                if (viewController != null)
                {
                    // PickedUp is sent on every drag update, not only the first one.
                    viewController.PickedUp();
                }
            }
        }

        private void DragCamera(Vector2 touchPos)
        {
            // position new lookat position
            Vector3 newLookAt = Camera.main.ScreenToWorldPoint(touchPos);
            Vector3 previousLookat = Camera.main.ScreenToWorldPoint(previousTouchPos);
            // The delta is previous minus new, so the look-at point moves against the finger and
            // the world appears to follow it. Dragging one world unit to the right shifts the
            // look-at point one unit to the left.
            Vector3 deltaPos = previousLookat - newLookAt;

            cameraContainerController.activeController.LookAtPosition += deltaPos;
        }
	}
}

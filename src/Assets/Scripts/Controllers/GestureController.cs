using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.MergeKingdom.Controllers
{
    /// <summary>
    /// This class is to handle gesture such as tap and drag
    /// </summary>
    public class GestureController : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// Constructor
        /// 
        /// defines enableGesture and enablePinch values
        /// </summary>
        /// <param name="worldController"></param>
        public GestureController(WorldController worldController)
        {
            this.worldController = worldController;
            enableGesture = true;
            enablePinch = true;
        }

        /// <summary>
        /// Enables or disabling gestures
        /// </summary>
        public bool enableGesture { get; set; }

        /// <summary>
        /// Enables or disabling pinch gesture
        /// </summary>
        public bool enablePinch { get; set; }

        /// <summary>
        /// Initialize class properties
        /// </summary>
        public void Initialize()
        {
            // Must run before Execute, which uses gameConfig and tutEvents without null checks.
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            tutEvents = dataProvider.GetData<TutorialEvents>("tutorial_events", null);
            gameConfig = dataProvider.GetData<GameConfig>("game_config", null);
        }

        /// <summary>
        /// Manage gesture input and call handlers for tap, drag and pinch
        /// </summary>
        public void Execute()
        {
            //manage hold 
            if (!isDragging && DetectAnyTouch() && IsHolding())
            {
                // Unscaled time keeps the hold timer running when Time.timeScale is changed. It
                // only counts while no drag has started.
                holdElapseTime += Time.unscaledDeltaTime;
                if (holdElapseTime > gameConfig.holdThresholdTime)
                {
                    // Once the threshold is passed, the coming tap up is swallowed unless a drag
                    // starts.
                    blockTapUp = true;
                }
            }

            if (DetectAnyTouch() && !IsUIObject(EventSystem.current) && enableGesture)
            {
                UpdateTouchPositionAndId();
                if (HasTappedDown())
                {
                    blockTapUp = false; //allow a new tap up event
                    // ResetDrag also zeroes the hold timer for the new touch.
                    ResetDrag();
                    tapDownEntity = GetInputTarget();
                    // Reference point for the drag distance in IsPerformingDrag.
                    tapDownPosition = GetTouchPos();
                    NotifyTapDown();
                    TutorialSystem.Notify(tutEvents.tapDown);
                }
                else if (HasTappedUp())
                {
                    // Cleared before the block check so a swallowed release also forgets the
                    // tapped entity.
                    tapDownEntity = null;
                    if (blockTapUp) //block a tap up event 
                    {
                        blockTapUp = false;
                        ResetDrag();
                        ResetTouchPositionAndId();
                        // Returning here also skips the pinch check for this frame.
                        return;
                    }

                    // Ending a drag takes precedence. IsDoubleTap is not called then, so a drag
                    // release never counts toward a double tap.
                    if (isDragging)
                    {
                        NotifyEndDrag();
                    }
                    else if (IsDoubleTap())
                    {
                        NotifyDoubleTap();
                        TutorialSystem.Notify(tutEvents.doubleTap);
                    }
                    else
                    {
                        NotifyTapUp();
                        TutorialSystem.Notify(tutEvents.tapUp);
                    }
                    
                }
                else if (IsPerformingDrag() || isDragging)
                {
                    if (!isDragging)
                    {
                        // A tap down on a locked cell never starts a drag. isDragging stays false,
                        // so this check repeats every frame of the movement.
                        bool isTapDownOnLockedCell = tapDownEntity != null && tapDownEntity.hasGrid && tapDownEntity.grid.cell != null 
                            && tapDownEntity.grid.cell.IsLocked;

                        if (!isTapDownOnLockedCell)
                        {
                            // Drag handlers are notified even when nothing draggable was touched;
                            // draggedEntity is then null.
                            draggedEntity = EntityCanBeDragged(tapDownEntity) ? tapDownEntity : null;
                            NotifyStartDrag();
                            isDragging = true;
                            // A hold past the threshold set blockTapUp. Clearing it here lets the
                            // release reach NotifyEndDrag instead of being swallowed by the early
                            // return.
                            if (holdElapseTime > gameConfig.holdThresholdTime)
                            {
                                blockTapUp = false; // allow it to go through tap up since it is dragging
                            }
                        }
                    }
                    else
                    {
                        NotifyDrag();
                    }
                }

                if (enablePinch && IsPinching())
                {
                    NotifyPinch();
                }

            }
            else
            {
                // A touch over UI ends any running drag so handlers see it finish. A tap down on
                // UI also blocks the matching tap up, so releasing elsewhere is not taken as a
                // tap.
                if (DetectAnyTouch() && IsUIObject(EventSystem.current))
                {
                    if (isDragging)
                    {
                        NotifyEndDrag();
                    }
                    if (HasTappedDown())
                    {
                        blockTapUp = true; //block the upper event since the tap down was on UI
                    }
                }
                // Also runs on every frame with no touch, so drag and finger tracking start fresh
                // on the next touch.
                ResetDrag();
                ResetTouchPositionAndId();
            }
        }

        /// <summary>
        /// Checks if there is an ui object under the currently touched position
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        public static bool IsUIObject(EventSystem current)
        {
            PointerEventData event_data = new PointerEventData(current);
            // Tests Input.mousePosition, not the tracked touch position. Only hits on the "UI" or
            // "InGameUI" layers count.
            event_data.position = Input.mousePosition;
            List<RaycastResult> raycast_results = new List<RaycastResult>();
            current.RaycastAll(event_data, raycast_results);

            if (raycast_results.Count > 0)
            {
                foreach (RaycastResult result in raycast_results)
                {
                    string layerName = LayerMask.LayerToName(result.gameObject.layer);
                    if (layerName == "UI" || layerName == "InGameUI")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds drag handler
        /// </summary>
        /// <param name="d"></param>
        public void AddDragHandler(DragHandler d)
        {
            dragHandlers.Add(d);
        }

        /// <summary>
        /// Add tap handler
        /// </summary>
        /// <param name="t"></param>
        public void AddTapHandler(TapHandler t)
        {
            tapHandlers.Add(t);
        }

        /// <summary>
        /// Adds pinch handler
        /// </summary>
        /// <param name="p"></param>
        public void AddPinchHandler(PinchHandler p)
        {
            pinchHandlers.Add(p);
        }

        /// <summary>
        /// Adds double tap handler
        /// </summary>
        /// <param name="dt"></param>
        public void AddDoubleTapHanlder(DoubleTapHandler dt)
        {
            doubleTapHandler.Add(dt);
        }

        /// <summary>
        /// Notifies drag handlers that a drag has been started
        /// </summary>
        private void NotifyStartDrag()
        {
            // Handlers run in registration order, and the first one returning true consumes the
            // event. The same rule applies to every Notify method.
            foreach (DragHandler handler in dragHandlers)
            {
                if (handler.StartDrag(GetTouchPos(), draggedEntity))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notifies drag handlers that a drag is being performed
        /// </summary>
        private void NotifyDrag()
        {
            foreach (DragHandler handler in dragHandlers)
            {
                if (handler.Drag(GetTouchPos(), draggedEntity))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notifies drag handlers that drag has ended
        /// </summary>
        private void NotifyEndDrag()
        {
            foreach (DragHandler handler in dragHandlers)
            {
                if (handler.EndDrag(GetTouchPos(), draggedEntity))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notifies tap handlers that an entity has been tapped
        /// </summary>
        private void NotifyTapDown()
        {
            foreach (TapHandler handler in tapHandlers)
            {
                if (handler.TapDown(GetTouchPos(), tapDownEntity))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notifies tap handlers that an entity has been tapped
        /// </summary>
        private void NotifyTapUp()
        {
            // The target is hit-tested again at the release position rather than reusing
            // tapDownEntity.
            Entity target = GetInputTarget();
            foreach (TapHandler handler in tapHandlers)
            {
                if (handler.TapUp(GetTouchPos(), target))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notify double tap handlers that an entity has been double tapped
        /// </summary>
        private void NotifyDoubleTap()
        {
            Entity target = GetInputTarget();
            foreach (DoubleTapHandler handler in doubleTapHandler)
            {
                if (handler.DoubleTap(GetTouchPos(), target))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Notifies pinch handlers that there has been a pinch
        /// </summary>
        private void NotifyPinch()
        {
            foreach (PinchHandler handler in pinchHandlers)
            {
                // Uses the raw positions of touches 0 and 1, not the tracked finger.
                if (handler.Pinch(Input.GetTouch(0).position, Input.GetTouch(1).position))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Determine if the Entity associated with the currently hitted view can be dragged
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private bool EntityCanBeDragged(Entity entity)
        {
            if (entity == null || !entity.hasGameObject)
            {
                return false;
            }

            return entity.gameObject.canDrag;
        }

        /// <summary>
        /// Updates the touch position and the finger Id associated with it
        /// </summary>
        private void UpdateTouchPositionAndId()
        {
            if (firstFingerId == -1)
            {
                firstFingerId = Input.GetTouch(0).fingerId;
                touchPos = Input.GetTouch(0).position;
            }
            else
            {
                // Follows the captured finger by id, because its index in Input.touches can
                // change. If that finger is gone, touchPos keeps its last value.
                foreach (Touch touch in Input.touches)
                {
                    if (touch.fingerId == firstFingerId)
                    {
                        touchPos = touch.position;
                    }
                }
            }
            
            // When touch 0 is not the tracked finger, the offset makes GetTouchPos report touch
            // 0's position. For example, tracked (100,200) and touch 0 at (150,260) give an offset
            // of (50,60), so GetTouchPos returns (150,260).
            if (firstFingerId != Input.GetTouch(0).fingerId)
            {
                touchPosOffset = (Input.GetTouch(0).position - touchPos);
            }
        }

        /// <summary>
        /// Reset current touch position and id
        /// </summary>
        private void ResetTouchPositionAndId()
        {
            // -1 means no finger is tracked; the next UpdateTouchPositionAndId captures touch 0
            // again.
            firstFingerId = -1;
            touchPosOffset = Vector2.zero;
            holdElapseTime = 0;
        }

        /// <summary>
        /// Reset drag values
        /// </summary>
        private void ResetDrag()
        {
            isDragging = false;
            draggedEntity = null;
            holdElapseTime = 0;
        }

        /// <summary>
        /// Checks if there is any touch input
        /// </summary>
        /// <returns></returns>
        public static bool DetectAnyTouch()
        {
            return Input.touchCount > 0;
        }

        /// <summary>
        /// Converts screen pixel quantity to inches based on the device DPI.
        /// </summary>
        /// <param name="screenPixelAmount"></param>
        /// <returns></returns>
        public static float ScreenToInches(float screenPixelAmount)
        {
            // Example: 320 px at 160 dpi is 2 inches. Screen.dpi is 0 when the device does not
            // report it, and the result is then not finite.
            return screenPixelAmount / Screen.dpi;
        }

        /// <summary>
        /// Checks if there is a touch down on the screen
        /// </summary>
        /// <returns></returns>
        public static bool HasTappedDown()
        {
            // Only the phase of touch 0 is examined.
            return Input.touchCount > 0 && Input.GetTouch(0).phase.Equals(TouchPhase.Began);
        }

        /// <summary>
        /// Checks if there is a touch up on the screen
        /// </summary>
        /// <returns></returns>
        public static bool HasTappedUp()
        {
            return Input.touchCount > 0 && Input.GetTouch(0).phase.Equals(TouchPhase.Ended);
        }

        /// <summary>
        /// Checks if the screen is being held for a period of time
        /// </summary>
        /// <returns></returns>
        public static bool IsHolding()
        {
            return Input.touchCount > 0 && !IsPerformingDrag();
        }

        /// <summary>
        /// Checks if the user has performed a fast double tap
        /// </summary>
        /// <returns></returns>
        public static bool IsDoubleTap()
        {
            CheckDoubleTapElapseTime();

            // A first tap up only records its time and returns false, so it is delivered as a
            // normal tap up. A second tap up within doubleTapMaxElapseTime becomes a double tap
            // instead.
            if (tapUpTime == -1)
            {
                tapUpTime = Time.realtimeSinceStartup;
                return false;
            }
            
            float elapseTime = Time.realtimeSinceStartup - tapUpTime;
            tapUpTime = -1;
            // Both bounds are strict; zero elapsed time is not a double tap. Resetting to -1 makes
            // a third tap start a new pair.
            return elapseTime > Mathf.Epsilon && elapseTime < gameConfig.doubleTapMaxElapseTime;
        }

        /// <summary>
        /// Checks if elapse time of tapUpTime is greater than doubleTapMaxElapseTime, and reset it to -1 if is.
        /// </summary>
        private static void CheckDoubleTapElapseTime()
        {
            // A recorded tap older than doubleTapMaxElapseTime is dropped, so a slow second tap
            // starts a new pair. The starting value 0 counts as a tap at startup until this check
            // clears it.
            if (tapUpTime != -1 && Time.realtimeSinceStartup - tapUpTime > gameConfig.doubleTapMaxElapseTime)
            {
                tapUpTime = -1;
            }
        }

        /// <summary>
        /// Checks if the user is performing a drag
        /// </summary>
        /// <returns></returns>
        public static bool IsPerformingDrag()
        {
            // Measured in inches so the drag threshold is the same physical distance at any pixel
            // density. For example, 32 px at 320 dpi is 0.1 inch.
            float dist_x = ScreenToInches((GetTouchPos() - tapDownPosition).magnitude);
            // Only reports a drag start while touch 0 is in the Moved phase. Once isDragging is
            // set, Execute keeps dragging without this check.
            return !IsPinching() && Mathf.Abs(dist_x) > gameConfig.dragActivationDistance && DetectAnyTouch()
                && Input.GetTouch(0).phase.Equals(TouchPhase.Moved);
        }

        /// <summary>
        /// Checks if the screen is being pinch
        /// </summary>
        /// <returns></returns>
        public static bool IsPinching()
        {
            // Either of the first two touches moving counts; further touches are ignored.
            return Input.touchCount >= 2 && (Input.GetTouch(0).phase.Equals(TouchPhase.Moved)
                  || Input.GetTouch(1).phase.Equals(TouchPhase.Moved));
        }

        /// <summary>
        /// Gets the touched position in the screen
        /// </summary>
        /// <returns></returns>
        public static Vector2 GetTouchPos()
        {
            return touchPos + touchPosOffset;
        }

        /// <summary>
        /// Gets the entity that's is being tapped
        /// </summary>
        /// <returns></returns>
        private Entity GetInputTarget()
        {
            int floatingObjectLayer = 1 << LayerMask.NameToLayer("FloatingObject");
            int mapObjectLayer = 1 << LayerMask.NameToLayer("MapObject");
            int dragLayer = 1 << LayerMask.NameToLayer("DragLayer");
            Ray ray = Camera.main.ScreenPointToRay(GetTouchPos());

            //dirty hack to make raycast respect view layering
            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, Vector2.down, Mathf.Epsilon, floatingObjectLayer | dragLayer | mapObjectLayer);

            // RaycastAll orders hits by distance, not by view layering. The first layer in
            // layerPriority that has a hit wins, and within that layer the first hit in the array.
            foreach (string sortLayerName in gameConfig.layerPriority)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    RaycastHit2D hit = hits[i];
                    if (hit.transform.gameObject.layer == LayerMask.NameToLayer(sortLayerName))
                    {
                        Entity hitEntity = GetEntityWithView(hit.transform.gameObject);
                        bool hitEntityIsDeadOrLockedCell = hitEntity.hasGrid && hitEntity.grid.cell != null 
                            && (hitEntity.grid.cell.IsLocked || !worldController.CanSelectCellEntity(hitEntity.grid.cell));
                        // A hit on a locked or unselectable cell yields null; it does not fall
                        // through to lower layers or to the grid cell.
                        return  hitEntityIsDeadOrLockedCell ? null : hitEntity;
                    }
                }
            }

            // if did not touch anything return cell object
            Vector2 cartPos = isoTransform.ScreenToCart(GetTouchPos());
            // The casts truncate toward zero, e.g. cart (2.7, -0.4) gives cell (2, 0).
            Entity cellEntity = worldController.GetEntityAt((int)cartPos.x, (int)cartPos.y);
            if (cellEntity != null && cellEntity.hasGrid && cellEntity.grid.cell != null && !cellEntity.grid.cell.IsLocked
                  && worldController.CanSelectCellEntity(cellEntity.grid.cell))
            {
                return cellEntity;
            }

            return null;
        }

        /// <summary>
        /// Gets the entity based on the passed view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private Entity GetEntityWithView(GameObject view)
        {
            // Scans every entity in the View group on each lookup and returns null when none owns
            // the view.
            Entity[] entities = Pools.sharedInstance.game.GetGroup(GameMatcher.View).GetEntities();
            foreach (Entity entity in entities)
            {
                if (entity.viewObject == view)
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Cancels the current drag if there is one
        /// </summary>
        public void CancelDrag()
        {
            // A drag with a null draggedEntity is left running.
            if (!isDragging || draggedEntity == null)
            {
                return;
            }

            NotifyEndDrag();
            ResetDrag();
            // Clears the block so the release that follows is handled as a normal tap up.
            blockTapUp = false;
        }

        private WorldController worldController;

        private List<DragHandler> dragHandlers = new List<DragHandler>();
        private List<TapHandler> tapHandlers = new List<TapHandler>();
        private List<PinchHandler> pinchHandlers = new List<PinchHandler>();
        private List<DoubleTapHandler> doubleTapHandler = new List<DoubleTapHandler>();

        /// <summary>
        /// Static state is shared by every instance and the static helpers. gameConfig is set in
        /// Initialize, which must run before IsDoubleTap or IsPerformingDrag are called.
        /// </summary>
        private static Vector2 touchPos = new Vector2();
        private static Vector2 touchPosOffset = new Vector2();
        private static int firstFingerId = -1;
        /// <summary>
        /// -1 means no first tap is pending.
        /// </summary>
        private static float tapUpTime = 0;
        private static Vector2 tapDownPosition;
        private static GameConfig gameConfig;
        private DataProvider dataProvider;
        private IsoTransform isoTransform;
        private bool isDragging;
        private bool blockTapUp;
        private float holdElapseTime;
        private Entity draggedEntity;
        private Entity tapDownEntity;
        private TutorialEvents tutEvents;

    }
}

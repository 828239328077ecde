/*
 * Turns pointer input into events about the object under the pointer, in a mode chosen through the
 * static Enable and Disable calls. Each frame Update dispatches on Mode. Single-touch mode reads
 * mouse button 0 and raycasts from TouchCam against Mask to pick a Focus object, then raises
 * began, moved, ended, cancelled and double-tap events. Multi-touch mode tracks Input.touches by
 * count and passes the whole touch array to the multi-touch events. Focus, _lastFocus and
 * _lastTime carry state between frames, and a double tap is found by comparing a gesture with the
 * last finished one.
 */
using System;
using UnityEngine;

namespace Quavinix
{
    public class SimpleTouchManager : BaseManager<SimpleTouchManager>
    {
        public enum InputModeType
        {
            Disabled,
            SingleTouch,
            MultiTouch
        }

        #region Event
        public static event Action<GameObject> TouchBegan;
        public static event Action<GameObject, Vector3> TouchMoved;
        public static event Action<GameObject, Vector3> TouchEnded;
        public static event Action<GameObject> TouchCancelled;
        public static event Action<GameObject> TouchDoubleTap;

        // for multi-touch
        public static event Action<Touch[]> MultiTouchBegan;
        public static event Action<Touch[]> MultiTouchMoved;
        public static event Action<Touch[]> MultiTouchEnded;
        #endregion

        public InputModeType Mode { get; private set; }
        public Camera TouchCam { get; private set; }
        public LayerMask Mask { get; private set; }
        public GameObject Focus { get; private set; }
        public Vector3 HitPosition { get; private set; }
        public Vector3 TouchScreenPosition { get; private set; }

        public RaycastHit _raycastHit;
        private Vector3 _origin;
        private Vector3 _delta;
        private GameObject _lastFocus;
        /// <summary>
        /// Starts at -1 with _lastFocus null, so the first gesture can never match as a double tap.
        /// </summary>
        private float _lastTime = -1.0f;
        /// <summary>
        /// Seconds allowed between one gesture and the next on the same object for them to count as
        /// a double tap; each Enable call replaces it.
        /// </summary>
        private float _doubleTapThreshold = 1.0f;

        // for multi-touch
        private int _touchCount;
        private int _firstTouchID;

        public SimpleTouchManager()
        {
            Mode = InputModeType.Disabled;
            Focus = null;
        }

        protected override void CustomDispose()
        {
            // Turning the mode off stops Update from reading input.
            Disable();
        }

        #region SimpleTouchManager Control Flow

        // It's a good practice to disable the touch mode if you're transitioning to another scene.
        public static void Disable()
        {
            // Only Mode changes here; Focus and the double-tap record are kept, so in single-touch
            // mode the next press after re-enabling raises TouchCancelled on any object still in
            // focus.
            Instance.Mode = InputModeType.Disabled;
        }

        // Set the Camera and LayerMask for the touch checking event.
        public static void EnableSingleTouchMode(Camera camera, int layerMask, float doubleTapThreshold)
        {
            if (Instance.Mode != InputModeType.Disabled)
            {
                Disable();
            }
            Instance.Mode = InputModeType.SingleTouch;
            Instance.TouchCam = camera;
            // The int converts implicitly to LayerMask, so a value such as 1 << 8 limits raycasts
            // to layer 8.
            Instance.Mask = layerMask;

            Instance._doubleTapThreshold = doubleTapThreshold;
        }

        public static void EnableMultiTouchMode(Camera camera, int layerMask, float doubleTapThreshold)
        {
            if (Instance.Mode != InputModeType.Disabled)
            {
                Disable();
            }
            // Same setup as single-touch mode; only the Mode value differs, which routes Update to
            // UpdateMultiTouch.
            Instance.Mode = InputModeType.MultiTouch;
            Instance.TouchCam = camera;
            Instance.Mask = layerMask;

            Instance._doubleTapThreshold = doubleTapThreshold;
        }

        // abort the touch if it's happening
        public static void AbortTouch()
        {
            if (Instance != null)
            {
                // Clearing Focus makes later moved and ended input be ignored until a new hit, and
                // clearing _lastFocus stops the next tap from counting as a double tap; no event
                // is raised.
                Instance.Focus = null;
                Instance._lastFocus = null;
            }
        }
        #endregion

        #region private section(s)
        private void Update()
        {
            // if funny things happen during input, simply abort the touch and continue.
            try
            {
                switch (Mode)
                {
                    case InputModeType.Disabled: // nothing to do
                        break;
                    
                    case InputModeType.SingleTouch:
                        UpdateSingleTouch();
                        break;
                    case InputModeType.MultiTouch:
                        UpdateMultiTouch();
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from the handlers or from an event subscriber, for example a null
                // TouchCam, drops the current gesture instead of leaving Update.
                AbortTouch();
            }
        }

        private void UpdateSingleTouch()
        {
            // Convert screen touch position to world
            Vector3 screenpoint = Input.mousePosition;
            // ScreenToWorldPoint treats z as the distance in front of the camera; with the camera
            // at local z = -10 this is 10, which lands on the z = 0 plane when the camera faces +z
            // with no parent offset.
            screenpoint.z = -TouchCam.transform.localPosition.z;

            // new touch began
            if (Input.GetMouseButtonDown(0))
            {
                HandleSingleTouch(screenpoint, TouchPhase.Began);
            }

            // This is also true on the frame the button goes down, so Began is followed at once by
            // a Moved with a zero delta, and _delta is refreshed before any Ended.
            if (Input.GetMouseButton(0))
            {
                HandleSingleTouch(screenpoint, TouchPhase.Moved);
            }

            if (Input.GetMouseButtonUp(0))
            {
                HandleSingleTouch(screenpoint, TouchPhase.Ended);
            }
        }

        private void UpdateMultiTouch()
        {
            if (Input.touches.Length <= 0)
            {
                // The end is raised once, on the first frame with no touches, and null is passed
                // instead of an array.
                if (_touchCount > 0)
                {
                    HandleMultiTouch(null, TouchPhase.Ended);
                }
                _touchCount = 0;
                return;
            }

            int count = _touchCount;
            _touchCount = Input.touches.Length;

            // An unchanged count means the same gesture continues; any change, such as 1 to 2
            // fingers or 2 back to 1, restarts it as Began, which raycasts again from touches[0].
            if (_touchCount == count)
            {
                HandleMultiTouch(Input.touches, TouchPhase.Moved);
            }
            else
            {
                HandleMultiTouch(Input.touches, TouchPhase.Began);
            }
        }

        private void HandleSingleTouch(Vector3 screenpoint, TouchPhase touchPhase)
        {
            TouchScreenPosition = screenpoint;

            switch (touchPhase)
            {
                case TouchPhase.Began:
                    // A new press while an earlier object still has focus cancels that earlier
                    // gesture first.
                    if (Focus != null)
                    {
                        if (TouchCancelled != null)
                        {
                            TouchCancelled(Focus);
                        }
                        Focus = null;
                    }

                    // Cast involves the touch point being returned by the touch manager
                    if (Physics.Raycast(TouchCam.ScreenPointToRay(TouchScreenPosition), out _raycastHit, TouchCam.farClipPlane, Mask))
                    {
                        // save the hit information
                        HitPosition = _raycastHit.point;
                        // On a miss Focus stays null, so the Moved and Ended branches ignore the
                        // rest of this press; _origin is the world point of the press, at the same
                        // depth as later moves.
                        Focus = _raycastHit.transform.gameObject;
                        _origin = TouchCam.ScreenToWorldPoint(TouchScreenPosition);

                        // calling TouchDoubleTap(...) for double tap gesture
                        // TouchBegan(...) would also be called
                        if (_lastFocus == Focus && (Time.time - _lastTime) < _doubleTapThreshold)
                        {
                            // Reached when this press hits the object whose gesture ended less
                            // than _doubleTapThreshold seconds ago, e.g. threshold 0.3, ended at
                            // 5.0, pressed at 5.2; only TouchDoubleTap fires for this press, and
                            // TouchBegan does not.
                            if (TouchDoubleTap != null)
                            {
                                TouchDoubleTap(Focus);
                            }
                            // Clearing the record makes a third quick tap start a new pair instead
                            // of another double tap.
                            _lastFocus = null;
                            _lastTime = 0;
                            Debug.Log("# " + Focus.name);
                        }
                        else
                        {
                            Debug.Log("^ " + Focus.name);
                            if (TouchBegan != null)
                            {
                                TouchBegan(Focus);
                            }
                        }
                    }
                    break;

                case TouchPhase.Moved:
                    if (Focus != null)
                    {
                        // Delta is measured from the press point, not the previous frame, so it
                        // covers the whole drag.
                        _delta = TouchCam.ScreenToWorldPoint(TouchScreenPosition) - _origin;
                        if (TouchMoved != null)
                        {
                            TouchMoved(Focus, _delta);
                        }
                    }
                    break;

                case TouchPhase.Ended:
                    if (Focus != null)
                    {
                        if (TouchEnded != null)
                        {
                            TouchEnded(Focus, _delta);
                        }

                        // Recording the ended object and time is what lets the next Began detect a
                        // double tap.
                        _lastFocus = Focus;
                        _lastTime = Time.time;
                        Focus = null;
                    }
                    break;
            }
        }

        private void HandleMultiTouch(Touch[] touches, TouchPhase touchPhase)
        {
            switch (touchPhase)
            {
                case TouchPhase.Began:
                    // touches[0] becomes the primary finger; a ray miss leaves Focus and _origin
                    // unchanged and raises no event.
                    _firstTouchID = touches[0].fingerId;
                    TouchScreenPosition = new Vector3(touches[0].position.x, touches[0].position.y, -TouchCam.transform.localPosition.z);

                    if (Physics.Raycast(TouchCam.ScreenPointToRay(TouchScreenPosition), out _raycastHit, TouchCam.farClipPlane, Mask))
                    {
                        HitPosition = _raycastHit.point;
                        Focus = _raycastHit.transform.gameObject;
                        _origin = TouchCam.ScreenToWorldPoint(TouchScreenPosition);

                        if (MultiTouchBegan != null)
                        {
                            MultiTouchBegan(touches);
                        }
                    }
                    break;

                case TouchPhase.Moved:
                    if (Focus != null)
                    {
                        // Follows the primary finger while it is still down, otherwise adopts
                        // touches[0]; only TouchScreenPosition changes here, and no delta is
                        // computed.
                        bool isMatch = false;
                        foreach (Touch touch in touches)
                        {
                            if (touch.fingerId == _firstTouchID)
                            {
                                isMatch = true;
                                TouchScreenPosition = new Vector3(touch.position.x, touch.position.y, -TouchCam.transform.localPosition.z);
                                break;
                            }
                        }
                        if (!isMatch)
                        {
                            // use the first available touch position instead
                            _firstTouchID = touches[0].fingerId;
                            TouchScreenPosition = new Vector3(touches[0].position.x, touches[0].position.y, -TouchCam.transform.localPosition.z);
                        }

                        if (MultiTouchMoved != null)
                        {
                            MultiTouchMoved(touches);
                        }
                    }
                    break;

                case TouchPhase.Ended:
                    if (Focus != null)
                    {
                        // Receives null here, because UpdateMultiTouch passes no array once every
                        // finger is up.
                        if (MultiTouchEnded != null)
                        {
                            MultiTouchEnded(touches);
                        }

                        // Unlike single-touch mode, the double tap is checked when a gesture ends:
                        // two gestures ending on the same Focus within the threshold raise
                        // TouchDoubleTap after MultiTouchEnded.
                        if (_lastFocus == Focus && (Time.time - _lastTime) < _doubleTapThreshold)
                        {
                            if (TouchDoubleTap != null)
                            {
                                TouchDoubleTap(Focus);
                            }
                            _lastFocus = null;
                            _lastTime = 0;
                        }
                        else
                        {
                            _lastFocus = Focus;
                            _lastTime = Time.time;
                        }

                        Focus = null;
                    }
                    break;
            }
        }

        #endregion
    }
}

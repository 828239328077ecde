/*
 * Drives a touch-controlled camera with pan, flick inertia and pinch zoom, limited by a per-task
 * preset. Touch handlers set a destination; Update smooths the pan point toward it or coasts it
 * during a flick, evaluates the preset's zoom curves, clamps into the preset's limit collider and
 * writes the transform. While a task sequence plays or a fullscreen dialog shows, input is ignored
 * and the pan points are resynced from the transform. UpdatePreset picks the preset from player
 * progress and snaps to its checkpoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix;
using Quavinix.DecoratorMetaGame;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// The zoom curves map the 0..1 zoom percentage to height (ZoomY), depth (ZoomZ) and a tilt
    /// factor (ZoomRotation); the optional limit collider bounds where the camera can pan.
    /// </summary>
    [Serializable]
    public class CameraPreset
    {
        /// <summary>
        /// Task key and subtask key joined by a dot; keys "T" and "S" give "T.S".
        /// </summary>
        public string Key {  get { return TaskValue.Key + "." + SubTaskValue.Key; } }

        public DecoratorMetaTaskKeyModel TaskValue = new DecoratorMetaTaskKeyModel();
        public DecoratorMetaSubTaskKeyModel SubTaskValue = new DecoratorMetaSubTaskKeyModel();
        public GameObject DefaultCameraCheckpoint;

        public AnimationCurve ZoomY = new AnimationCurve();
        public AnimationCurve ZoomZ = new AnimationCurve();
        public AnimationCurve ZoomRotation = new AnimationCurve();

        [HideInInspector]
        public Collider WorldLimitPrefab;

        [HideInInspector]
        public Collider WorldLimitObject;

        public void Initialize() {
            CreateLimitCollider();
        }

        public void Destroy() {
            if (WorldLimitObject != null)
            {
                UnityEngine.Object.Destroy(WorldLimitObject.transform.gameObject);
                WorldLimitObject = null;
            }
        }

        /// <summary>
        /// Points outside the limit bounds move to the nearest point on them; with no limit object
        /// the point comes back unchanged.
        /// </summary>
        public Vector3 FindClosestPointOnBounds(Vector3 point) {
            if (WorldLimitObject != null) {
                if (!WorldLimitObject.bounds.Contains(point)) {
                    return WorldLimitObject.ClosestPointOnBounds(point);
                }
            }

            return point;
        }

        private void CreateLimitCollider() {
            if (this.WorldLimitObject == null && this.WorldLimitPrefab != null)
            {
                WorldLimitObject = GameObject.Instantiate(WorldLimitPrefab, DecoratorMetaPlayer.Instance.View.CameraAnchorsRoot.transform);
            }
        }
    }

    public float SmoothTime;
    public float FlickSmoothTime;

    public float ZoomSmoothTime;
    public float PinchZoomDistance;

    [HideInInspector]
    public List<CameraPreset> Presets = new List<CameraPreset>();

    /// <summary>
    /// _destinationPos is where the pan is heading and _dragPos the smoothed pan point; both leave
    /// out the zoom offset, which SetTransformValues adds back as _defaultZoomRot * _zoomPos.
    /// </summary>
    private Vector3 _destinationPos = Vector3.zero;
    private Vector3 _lastDragPos = Vector3.zero;
    private Vector3 _dragPos = Vector3.zero;

    /// <summary>
    /// SmoothDamp velocity of the pan, and also the starting speed of a flick when the touch ends.
    /// </summary>
    private Vector3 _velocity = Vector3.zero;

    private Quaternion _zoomRot = Quaternion.identity;
    private Quaternion _defaultRot = Quaternion.identity;
    /// <summary>
    /// Keeps only the yaw of _defaultRot, so zoom offsets turn about the vertical axis only.
    /// </summary>
    private Quaternion _defaultZoomRot = Quaternion.identity;
    private Vector3 _zoomPos = Vector3.zero;
    private Vector3 _zoomVelocity = Vector3.zero;
    private int _currentPresetIndex;

    private Plane _dragPlane;

    private float _flickVelocity; 

    private float _zoomPercentage;

    private float _pinchStartPercent;
    private float _pinchStartDistance;

    private bool _flick;

    private bool _inSequence;

    /// <summary>
    /// Reset to 0.25 on every blocked frame and counted down otherwise; while above zero, flicks
    /// are refused and the transform is left alone.
    /// </summary>
    private float _blockNextFlickTimer;
    private const float BLOCK_TIMER_DURATION = 0.25f;

    public CameraPreset CurrentPreset
    {
        get
        {
            if (_currentPresetIndex > -1 &&
                _currentPresetIndex < Presets.Count)
                return Presets[_currentPresetIndex];
            return null;
        }
    }
    
    public void OnDestroy()
    {
        foreach (CameraPreset cp in Presets)
        {
            cp.Destroy();
        }
        // The touch events are static, so they are removed here to stop calls into a destroyed
        // controller.
        SimpleTouchManager.MultiTouchBegan -= SimpleTouch_Began;
        SimpleTouchManager.MultiTouchMoved -= SimpleTouch_Moved;
        SimpleTouchManager.MultiTouchEnded -= SimpleTouch_Ended;
    }

    void Start ()
    {
        _dragPlane = new Plane(Vector3.up, Vector3.zero);
        foreach (CameraPreset preset in Presets)
        {
            preset.Initialize();
        }
        
        SimpleTouchManager.MultiTouchBegan += SimpleTouch_Began;
        SimpleTouchManager.MultiTouchMoved += SimpleTouch_Moved;
        SimpleTouchManager.MultiTouchEnded += SimpleTouch_Ended;
    }

	public void Update ()
    {
        // Blocked input cancels any flick, arms the block timer and resyncs both pan points from
        // the current transform, so nothing jumps when input resumes.
        if (_inSequence || UIDialogManager.AnyFullscreenShowing())
        {
            _flick = false;
            _blockNextFlickTimer = BLOCK_TIMER_DURATION;
            _velocity = Vector3.zero;
            Vector3 outVal = transform.position - _defaultZoomRot * _zoomPos;
            _dragPos = _destinationPos = outVal;
        }
        else {
            _blockNextFlickTimer = Mathf.Max(0, _blockNextFlickTimer - Time.deltaTime);
        }

        // On the frame a sequence ends, the resync above still runs with the old flag, then
        // OnLeaveSequence adopts the camera's pose before normal updating resumes.
        bool wasInSequence = _inSequence;
        if (BaseManager<TaskManager>.Instance != null)
            _inSequence = BaseManager<TaskManager>.Instance.IsPlayingSequence;

        if (_inSequence) return;
        if (wasInSequence)
            OnLeaveSequence();

        if (_flick)
        {
            UpdateFlick();
        }
        else
        {
            UpdateDrag();
        }
        UpdateZoom();
        // The transform stays as is for 0.25 seconds after input unblocks, so a pose set elsewhere
        // is not overwritten straight away.
        if (_blockNextFlickTimer <= 0)
            SetTransformValues();
    }

    public void UpdatePreset()
    {
        // Sorted by zone, then task, then subtask, highest first; the first preset whose task is
        // current, or whose subtask number is below the completed count for its task, wins. If
        // none match, _currentPresetIndex keeps its previous value.
        Presets.Sort(SortTaskDescending);
        var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        for (int i = 0; i < Presets.Count; ++i)
        {
            var preset = Presets[i];

            if (playerModel.CurrentTasks.Exists(
                delegate (string taskKey)
                {
                    return taskKey.Equals(preset.TaskValue.Key);
                }))
            {
                _currentPresetIndex = i;
                break;
            }

            int completedTask = 0;
            if (playerModel.CompletedTasks.TryGetValue(preset.TaskValue.Key, out completedTask))
            {
                // Example: with the task's completed count at 3, subtasks 0 to 2 qualify and
                // subtask 3 does not; descending order tries subtask 2 first.
                if (preset.SubTaskValue.SubTask < completedTask)
                {
                    _currentPresetIndex = i;
                    break;
                }
            }
        }

        UpdateCameraDefaults();
        SetTransformValues();
    }

    private int SortTaskDescending(CameraPreset v1, CameraPreset v2)
    {
        return SortTask(v1, v2, 1);
    }

    /// <param name="sortVal">Descending(1) or Ascending(-1)</param>
    private int SortTask(CameraPreset v1, CameraPreset v2, int sortVal = 1)
    {
        if (v1.TaskValue.Zone < v2.TaskValue.Zone)
        {
            return sortVal;
        }
        else if (v1.TaskValue.Zone == v2.TaskValue.Zone)
        {
            if (v1.TaskValue.Task < v2.TaskValue.Task)
            {
                return sortVal;
            }
            else if (v1.TaskValue.Task == v2.TaskValue.Task)
            {
                if (v1.SubTaskValue.SubTask < v2.SubTaskValue.SubTask)
                {
                    return sortVal;
                }
                else if (v1.SubTaskValue.SubTask == v2.SubTaskValue.SubTask)
                {
                    return 0;
                }
            }
        }

        return (-1 * sortVal);
    }

    private void UpdateCameraDefaults()
    {
        CameraPreset preset = CurrentPreset;
        if (preset != null) {
            if (preset.DefaultCameraCheckpoint != null)
            {
                _defaultRot = preset.DefaultCameraCheckpoint.transform.rotation;
                _destinationPos = preset.DefaultCameraCheckpoint.transform.position;
            }
            else
            {
                _defaultRot = transform.rotation;
                _destinationPos = transform.position;
            }
        }
        _defaultZoomRot = Quaternion.AngleAxis(_defaultRot.eulerAngles.y, Vector3.up);
        _dragPos = _destinationPos;
    }

    private void SimpleTouch_Began(Touch[] touches)
    {
        if (_inSequence || UIDialogManager.AnyFullscreenShowing())
        {
            _flick = false;
            _blockNextFlickTimer = BLOCK_TIMER_DURATION;
            _velocity = Vector3.zero;
            Vector3 outVal = transform.position - _defaultZoomRot * _zoomPos;
            _dragPos = _destinationPos = outVal;
            return;
        }
        _flick = false;
        // The world hit point of the touch start anchors the drag plane, so panning follows the
        // ground at the touched height.
        _lastDragPos = BaseManager<SimpleTouchManager>.Instance.HitPosition;
        _dragPlane.SetNormalAndPosition(Vector3.up, _lastDragPos);
        Vector3 v = transform.position - _defaultZoomRot * _zoomPos;
        _destinationPos = v;
        _dragPos = v;
        _velocity = Vector3.zero;

        _pinchStartPercent = _zoomPercentage;
        _pinchStartDistance = FindMultiTouchDistance(touches);
    }
    
    private void SimpleTouch_Moved(Touch[] touches)
    {
        if (_inSequence || UIDialogManager.AnyFullscreenShowing())
        {
            _flick = false;
            _blockNextFlickTimer = BLOCK_TIMER_DURATION;
            _velocity = Vector3.zero;
            Vector3 outVal = transform.position - _defaultZoomRot * _zoomPos;
            _dragPos = _destinationPos = outVal;
            return;
        }

        if (touches.Length > 1)
        {
            float distance = FindMultiTouchDistance(touches);
            // Example: PinchZoomDistance 200, start at 0.5, fingers spread 100 pixels further: 0.5
            // + 100 / 200 = 1.0.
            float percent = _pinchStartPercent + (distance - _pinchStartDistance) / PinchZoomDistance;
            _zoomPercentage = Mathf.Clamp01(percent);
            if (_zoomPercentage <= 0f || _zoomPercentage >= 1f)
            {
                _pinchStartDistance = distance;
                _pinchStartPercent = percent;
            }
        }
        else
        {
            // The transform is first set to the destination pose; the plane hit's offset from the
            // touch-start point is then taken off the destination, pulling the touched ground
            // point back under the finger.
            transform.position = _destinationPos + _defaultZoomRot * _zoomPos;
            Ray r = BaseManager<SimpleTouchManager>.Instance.TouchCam.ScreenPointToRay(BaseManager<SimpleTouchManager>.Instance.TouchScreenPosition);
            float enter;
            if (_dragPlane.Raycast(r, out enter))
            {
                Vector3 v = r.GetPoint(enter);
                Vector3 d = v - _lastDragPos;
                _destinationPos -= d;
            }
        }
    }

    private void SimpleTouch_Ended(Touch[] touches)
    {
        if (_inSequence || UIDialogManager.AnyFullscreenShowing()) return;

        // A release with pan velocity left starts a flick, unless input was blocked within the
        // last 0.25 seconds, in which case all motion stops.
        if (_velocity.magnitude > 0.0f)
        {
            if (_blockNextFlickTimer > 0)
            {
                _flick = false;
                _velocity = Vector3.zero;
                _dragPos = _destinationPos = transform.position;
            }
            else {
                _flick = true;
            }
        }
    }

    private void UpdateDrag()
    {
        _dragPos = Vector3.SmoothDamp(_dragPos, _destinationPos, ref _velocity, SmoothTime);
    }

    private void UpdateFlick()
    {
        if (_blockNextFlickTimer > 0)
            return;

        // The speed decays over about FlickSmoothTime with the direction kept; once it is no
        // longer above zero the destination is set where the flick stopped, so drag smoothing does
        // not pull back.
        var smoothedMagnitude = Mathf.SmoothDamp(_velocity.magnitude, 0, ref _flickVelocity, FlickSmoothTime);
        if (smoothedMagnitude > 0)
        {
            _velocity = _velocity.normalized * smoothedMagnitude;
            _dragPos += _velocity * Time.deltaTime;
        }
        else
        {
            _flick = false;
            _destinationPos = _dragPos;
        }
    }

    private void UpdateZoom()
    {
        CameraPreset preset = CurrentPreset;
        if (preset != null) {
            Vector3 pos = new Vector3(0, (preset.ZoomY.Evaluate(_zoomPercentage)), preset.ZoomZ.Evaluate(_zoomPercentage));
            // The tilt is the curve value times the percentage, so at zero zoom it is always zero
            // whatever the curve holds.
            Quaternion rot = Quaternion.AngleAxis(preset.ZoomRotation.Evaluate(_zoomPercentage) * _zoomPercentage, Vector3.right);
            _zoomPos = Vector3.SmoothDamp(_zoomPos, pos, ref _zoomVelocity, SmoothTime);
            _zoomRot = Quaternion.Lerp(_zoomRot, rot, Time.time * SmoothTime);
        }
    }

    private void SetTransformValues()
    {
        CameraPreset preset = CurrentPreset;
        if (preset != null) {
            // Clamps the pan point into the preset's limit bounds, then pins its height to the
            // destination's.
            _dragPos = preset.FindClosestPointOnBounds(_dragPos);
        }
        _dragPos.y = _destinationPos.y;
        // Final pose: pan point plus the yaw-rotated zoom offset, and the default rotation
        // followed by the zoom tilt about the local x axis.
        transform.position = _dragPos + _defaultZoomRot * (_zoomPos);
        transform.rotation = _defaultRot * _zoomRot;
    }

    private void OnLeaveSequence()
    {
        // Zoom is reset and the pose left by the sequence becomes the new default, so the camera
        // is not pulled back to its earlier position.
        _zoomPercentage = 0;
        _zoomPos = Vector3.zero;
        _zoomRot = Quaternion.identity;
        _dragPos = transform.position;
        _destinationPos = transform.position;
        _defaultRot = transform.rotation;
        _defaultZoomRot = Quaternion.AngleAxis(_defaultRot.eulerAngles.y, Vector3.up);

    }

    private float FindMultiTouchDistance(Touch[] touches)
    {
        // Returns the diagonal of the box around all touches, which for two touches is their
        // distance: (0,0) and (30,40) give 50. With no touches the sentinels stay in place and the
        // result is infinite.
        Vector2 tl = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 br = new Vector2(float.MinValue, float.MinValue);

        foreach (Touch t in touches)
        {
            tl.x = Math.Min(t.position.x, tl.x);
            tl.y = Math.Min(t.position.y, tl.y);

            br.x = Math.Max(t.position.x, br.x);
            br.y = Math.Max(t.position.y, br.y);
        }

        return (br - tl).magnitude;
    }
}

// Stand-in for UnityEngine.Input: it reports what the host feeds it between frames (SetMouse); no touches, no keys.
// A button or key is "Down"/"Up" during the first frame after it changed (the change is seen at the end of that frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, T = 116, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }

    public static class Input
    {
        static Vector3 _mousePosition;
        static readonly bool[] _mouse = new bool[3], _mousePrev = new bool[3];
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysPrev = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        // ---- the host's side ----
        /// <summary>Moves the mouse and sets the left button (button 0).</summary>
        public static void SetMouse(Vector3 position, bool leftButtonDown) { _mousePosition = position; _mouse[0] = leftButtonDown; }

        internal static void Reset()
        {
            _mousePosition = Vector3.zero;
            for (int i = 0; i < 3; i++) { _mouse[i] = false; _mousePrev[i] = false; }
            _keys.Clear(); _keysPrev.Clear();
            _touches = new Touch[0];
        }
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) _mousePrev[i] = _mouse[i];
            _keysPrev.Clear(); _keysPrev.UnionWith(_keys);
        }

        // ---- the game's side ----
        public static Vector3 mousePosition { get { return _mousePosition; } }
        public static bool GetMouseButton(int button) { return _mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return _mouse[button] && !_mousePrev[button]; }
        public static bool GetMouseButtonUp(int button) { return !_mouse[button] && _mousePrev[button]; }
        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_keysPrev.Contains(key); }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
    }
}

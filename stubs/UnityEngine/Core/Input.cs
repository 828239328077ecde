// Stand-in for UnityEngine.Input: it reports what the host feeds it between frames (SetMouse, SetTouches, SetKey).
// A button or key is "Down"/"Up" during the first frame after it changed (the change is seen at the end of that frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static Vector3 _mousePosition;
        static readonly bool[] _mouse = new bool[3], _mousePrev = new bool[3];
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysPrev = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        // ---- the host's side ----
        /// <summary>Moves the mouse and sets the left button (button 0).</summary>
        public static void SetMouse(Vector3 position, bool leftButtonDown) { _mousePosition = position; _mouse[0] = leftButtonDown; }
        public static void SetMouseButton(int button, bool down) { _mouse[button] = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) _keys.Add(key); else _keys.Remove(key); }
        public static void SetTouches(params Touch[] touches) { _touches = touches ?? new Touch[0]; }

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
        public static bool mousePresent { get { return true; } }
        public static bool GetMouseButton(int button) { return _mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return _mouse[button] && !_mousePrev[button]; }
        public static bool GetMouseButtonUp(int button) { return !_mouse[button] && _mousePrev[button]; }
        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_keysPrev.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !_keys.Contains(key) && _keysPrev.Contains(key); }
        public static bool anyKey { get { return _keys.Count > 0 || _mouse[0] || _mouse[1] || _mouse[2]; } }
        public static bool anyKeyDown { get { foreach (KeyCode k in _keys) if (!_keysPrev.Contains(k)) return true; return GetMouseButtonDown(0); } }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
    }
}

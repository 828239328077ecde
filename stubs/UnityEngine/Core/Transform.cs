// Stand-in for UnityEngine.Transform and RectTransform: the parent/children tree (SetParent, Find, GetChild,
// childCount, iteration) and local/world position, rotation and scale (world = parent's
// TRS applied to the local values). RectTransform keeps its layout values plainly (no layout pass runs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal Transform() { }

        // ---- hierarchy ----
        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }
        public Transform root
        {
            get { Transform t = this; while (t._parent != null) t = t._parent; return t; }
        }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            for (Transform a = p; a != null; a = a._parent) if (ReferenceEquals(a, this)) return;   // itself or its own child: no cycle, the parent stays
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            GameObject go = gameObject;
            bool wasLive = go.IsLive;
            SceneManagement.SceneData oldScene = root.gameObject._sceneData;
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            else go._sceneData = oldScene;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            bool isLive = go.IsLive;
            if (!wasLive && isLive) Engine.ActivateTree(go);
            else if (wasLive && !isLive) Engine.DeactivateTree(go);
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur._children)
                    if (!c._destroyed && c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

        /// <summary>Puts a RectTransform in place of this Transform on the same object (AddComponent&lt;RectTransform&gt;).</summary>
        internal void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t._gameObject = go;
            t._localPosition = _localPosition; t._localRotation = _localRotation; t._localScale = _localScale;
            t._parent = _parent;
            if (_parent != null) _parent._children[_parent._children.IndexOf(this)] = t;
            foreach (Transform c in _children) { c._parent = t; t._children.Add(c); }
            _children.Clear();
            go._components[go._components.IndexOf(this)] = t;
            go._transform = t;
            _destroyed = true;
        }

        // ---- local values ----
        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world values ----
        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Unity derives lossyScale from the world matrix, so rotated parents with uneven scale
        /// change it; this stub multiplies the scales axis by axis and ignores rotation.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        /// <summary>Turns by the Euler angles about the object's own axes.</summary>
        public void Rotate(Vector3 eulers) { localRotation = _localRotation * Quaternion.Euler(eulers); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        RectTransform() { }

        /// <summary>
        /// Unity measures anchoredPosition from the anchor reference point, so it equals the local
        /// x and y only when the anchors sit at the parent's pivot; this stub always reads and
        /// writes the local x and y as they are.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>The rectangle in local space; with no layout pass its size is sizeDelta.</summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

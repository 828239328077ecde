// Stand-in for UnityEngine.Camera, Physics and the 3D colliders. Screen and world map one to one in x and y (a screen
// point (x, y) is the world point (x, y)); z is the distance from the camera, as in Unity. Physics.Raycast casts
// along the camera's view (+z) and hits the collider whose box contains the ray's x, y (nearest first), on the
// layers of the mask. Rigidbody is plain (no simulation).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>The enabled camera tagged "MainCamera" (else the first enabled camera).</summary>
        public static Camera main
        {
            get
            {
                Camera[] cams = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cams.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cams.FirstOrDefault();
            }
        }

        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(new Vector3(pos.x, pos.y, transform.position.z), Vector3.forward); }
        public Vector3 ScreenToWorldPoint(Vector3 pos) { return new Vector3(pos.x, pos.y, transform.position.z + pos.z); }
        public Vector3 WorldToScreenPoint(Vector3 pos) { return new Vector3(pos.x, pos.y, pos.z - transform.position.z); }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Collider best = null;
            float bestDist = float.PositiveInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                Bounds b = c.bounds;
                Vector3 o = ray.origin;
                if (o.x < b.min.x || o.x > b.max.x || o.y < b.min.y || o.y > b.max.y) continue;
                float dist = Mathf.Max(0f, b.min.z - o.z);
                if (b.max.z < o.z || dist > maxDistance || dist >= bestDist) continue;
                best = c; bestDist = dist;
            }
            if (best == null) return false;
            hitInfo.m_Collider = best;
            hitInfo.distance = bestDist;
            hitInfo.point = new Vector3(ray.origin.x, ray.origin.y, ray.origin.z + bestDist);
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>The world box: the local box moved and scaled by the transform (rotation ignored).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 size = LocalSize;
                return new Bounds(transform.TransformPoint(LocalCenter),
                                  new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalSize { get { return Vector3.one * (2f * radius); } }
    }

    /// <summary>Upright (along y).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { float d = 2f * radius; return new Vector3(d, Mathf.Max(height, d), d); } }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }
}

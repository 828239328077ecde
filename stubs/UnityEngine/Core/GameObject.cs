// Stand-in for UnityEngine.GameObject: components, AddComponent (Awake and OnEnable at once when active in a scene),
// GetComponent(s)(InChildren/InParent) matching subclasses and interfaces, SetActive (OnEnable/OnDisable), Find, tag,
// layer. An object made while a prefab is being built is a template: no scene, no messages until instantiated.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _isTemplate;
        internal SceneData _sceneData;   // meaningful on a root; children take their root's

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, true) { }
        public GameObject(string name, params Type[] components) : this(name, components, true) { }

        internal GameObject(string name, Type[] components, bool register)
        {
            this.name = name;
            _isTemplate = Engine.BuildingTemplate > 0;
            _sceneData = _isTemplate ? null : SceneManager.SceneForNewObjects;
            _transform = new Transform();
            Attach(_transform);
            Engine.Register(this);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        public override string name
        {
            get { return base.name; }
            set { base.name = value; }
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        public Scene scene { get { return new Scene(transform.root.gameObject._sceneData); } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf) return false;
                Transform p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        /// <summary>Live in a scene (not a prefab template) and active: the engine sends it messages.</summary>
        internal bool IsLive { get { return !_isTemplate && activeInHierarchy; } }

        internal void SetScene(SceneData s) { _sceneData = s; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasLive = IsLive;
            _activeSelf = value;
            bool isLive = IsLive;
            if (!wasLive && isLive) Engine.ActivateTree(this);
            else if (wasLive && !isLive) Engine.DeactivateTree(this);
        }

        // ---- components ----
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            if (componentType == typeof(RectTransform) || componentType.IsSubclassOf(typeof(RectTransform)))
            {
                if (_transform is RectTransform) return _transform;
                var rt = (RectTransform)Activator.CreateInstance(componentType, true);
                _transform.ReplaceWith(rt);
                return rt;
            }
            foreach (Attribute a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var rc = (RequireComponent)a;
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract && !req.IsInterface) AddComponent(req);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Engine.OnComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal IEnumerable<Component> LiveComponents { get { return _components.Where(c => !c._destroyed); } }

        public Component GetComponent(Type type) { return LiveComponents.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        /// <summary>The first component whose type has that name (plain or full).</summary>
        public Component GetComponent(string type) { return LiveComponents.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type); }
        public Component[] GetComponents(Type type) { return LiveComponents.Where(c => type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return LiveComponents.OfType<T>().ToArray(); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(this, type, includeInactive, list, true);
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        // the object the call is made on is searched whatever its active state; its inactive children only with includeInactive
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list, bool called = false)
        {
            if (!called && !includeInactive && !go.activeInHierarchy && !go._isTemplate) return;
            if (!called && !includeInactive && go._isTemplate && !go._activeSelf) return;
            list.AddRange(go.LiveComponents.Where(c => type.IsInstanceOfType(c)));
            foreach (Transform child in go._transform._children.ToArray())
                if (!child._destroyed) CollectInChildren(child.gameObject, type, includeInactive, list);
        }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive) { return GetComponentsInParent(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (Transform t = _transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (includeInactive || go.activeInHierarchy || go._isTemplate)
                    list.AddRange(go.LiveComponents.Where(c => type.IsInstanceOfType(c)));
            }
            return list.ToArray();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        /// <summary>A plain object named after the primitive, with a renderer and Unity's collider for that shape.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f); break;
                case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f); break;
            }
            return go;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Engine.LiveObjects().Where(g => g._transform.parent == null && g.activeInHierarchy && g.name == rootName))
                {
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
}

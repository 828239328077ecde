// Stand-in for Unity's cloning (Object.Instantiate) and its serialization rule. A GameObject (or a component's
// GameObject) is copied with its whole tree; the copies are built first, then fields are copied, and a reference
// to an object inside the copied tree is pointed at its copy. What is copied follows Unity's serializer: for the
// game's classes the serialized fields only (public or [SerializeField], not [NonSerialized], of a serializable
// type); the others keep what their constructor gave (so a clone's private state starts fresh). The engine's own
// stand-in classes copy all their fields except delegates (runtime listeners stay with the original) and
// [NonSerialized] runtime state.
// The copies get Awake/OnEnable once the tree is complete (if active).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are exactly what Unity's serializer reads

namespace UnityEngine
{
    /// <summary>
    /// Clones an object for Instantiate. An asset gets a fresh instance with its fields copied. A
    /// GameObject or component has its whole tree built first, with each original-to-copy pair
    /// recorded in a reference map, and its components' serialized fields copied second, so
    /// references into the tree resolve to the copies. The finished tree is parented and
    /// positioned, then made live unless a template is being built.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // an asset (ScriptableObject, placeholder art...): a new object with its fields copied
                Object copy = (Object)New(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            bool asTemplate = Engine.BuildingTemplate > 0;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Engine.BuildingTemplate++;
            try
            {
                root = CopyTree(srcGo, null, map);
                root.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            }
            finally { Engine.BuildingTemplate--; }

            Transform t = root.transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (worldPositionStays)
                {
                    Vector3 wp = srcGo.transform.position; Quaternion wr = srcGo.transform.rotation;
                    t.position = wp; t.rotation = wr;
                }
            }
            else if (position.HasValue) { t.localPosition = position.Value; t.localRotation = rotation.Value; }
            else { t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; }

            if (!asTemplate) Engine.MakeLive(root, SceneManagement.SceneManager.SceneForNewObjects);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            if (src._transform is RectTransform) go.AddComponent<RectTransform>();
            map[src._transform] = go._transform;
            if (parent != null) { go._transform._parent = parent; parent._children.Add(go._transform); }
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)New(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src._transform._children)
                if (!child._destroyed) CopyTree(child.gameObject, go._transform, map);
            return go;
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- the serialization rule ----

        static bool IsEngineType(Type t) { return t.Assembly == StubAssembly; }

        /// <summary>The fields Unity would serialize on this type (the engine's own classes: all but the bookkeeping).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;   // the engine's bookkeeping (awoken, started)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) && (f.Name == "_parent" || f.Name == "_children")) continue;
                    if (IsEngineType(t)) { if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.Attributes & FieldAttributes.NotSerialized) == 0) list.Add(f); continue; }
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fs = list.ToArray();
            _fields[type] = fs;
            return fs;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializableType(t.GetElementType());
            if (IsList(t)) { Type e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && IsSerializableType(e); }
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (IsEngineType(t)) return t.IsValueType || (t.Attributes & TypeAttributes.Serializable) != 0;
            if (t.Assembly == typeof(object).Assembly) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            // A struct value is returned whole, so an object reference inside a serialized struct
            // still points at the original, whereas Unity remaps such references to their copies.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Delegate) return null;
            if (depth > 10) return null;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) if (!(e is Delegate)) list.Add(CloneValue(e, map, depth + 1));
                return list;
            }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 || IsEngineType(t))
            {
                object copy = New(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}

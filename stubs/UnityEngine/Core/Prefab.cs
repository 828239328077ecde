// Stand-in for Unity's prefab assets: the stand-in PREFAB text format. A prefab asset is a template: it is in no
// scene and gets no messages (no Awake) until it is instantiated. The file <Name>.prefab builds a root object <Name>:
//   # comment                 (blank lines and lines starting with # or // are skipped)
//   Some.Namespace.TypeName   a component on the root (the type is looked up in Assembly-CSharp first, then in all
//                             loaded assemblies, by full name or plain name); a StateMachineBehaviour type adds
//                             that behaviour to the root's Animator (adding the Animator if there is none)
//   +Name                     a child of the root: a copy of the prefab Name.prefab (a nested prefab)
//   field: value              sets a field (or settable property) of the latest component above that has it (else
//                             the first that has it; else the object's own name/tag/layer/active). Values: numbers,
//                             bool, text, enum names, "x, y[, z]" for vectors, "r, g, b[, a]" for colors, "time,
//                             value, time, value..." keyframes for an AnimationCurve; for a
//                             GameObject or component field the prefab of that name in the same folder (the asset:
//                             built once, shared), or "." for the root object itself (or its component of the
//                             field's type); for a TextAsset the file of that name (a path relative to the prefab's
//                             folder, any extension); for other assets (sprite, clip...) a blank placeholder of that
//                             name. A list or array field takes several values, comma-separated. "+Name" for a
//                             GameObject or component field nests a copy of Name.prefab as a child of the root
//                             (as a scene or prefab holds a nested prefab instance) and points the field at it;
//                             "~Name" points it at the object of that name already in the tree (a nested one's child).
//                             A UnityEvent field (a Button's onClick...) takes persistent calls as text, e.g.
//                             "onClick: Type.Method(arg)" (see Events/UnityEvent.cs).
//   List[i].Field.Field: value   a field inside a serialized plain class, or a list of them (grown to index i)
// Auto-fill (for prefabs and for scene objects made by EngineHost.CreateSceneObject): every other serialized field
// (public or [SerializeField]) of the game's components whose type is GameObject or a concrete Component and which
// is still null gets a new child object named after the field, carrying that component; the child's own fields are
// filled the same way, each component type once per chain (types already on the way from the root are left null)
// so it ends. Arrays and lists stay empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Prefab
    {
        static readonly Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static void Reset() { _cache.Clear(); }

        /// <summary>The template built from the prefab file (the same object each time for one path; with
        /// shared false a new one that is not kept, e.g. to become a scene object).</summary>
        internal static GameObject Build(string path, bool shared = true)
        {
            string full = Path.GetFullPath(path);
            if (shared && _cache.TryGetValue(full, out GameObject cached) && cached != null) return cached;
            if (!File.Exists(full)) throw new FileNotFoundException("Stand-in prefab not found", full);
            Engine.BuildingTemplate++;
            try
            {
                var go = new GameObject(Path.GetFileNameWithoutExtension(full));
                _cache.TryGetValue(full, out GameObject previous);
                _cache[full] = go;
                string folder = Path.GetDirectoryName(full);
                Component last = null;
                int lineNo = 0;
                foreach (string raw in File.ReadAllLines(full))
                {
                    lineNo++;
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//")) continue;
                    int colon = line.IndexOf(':');
                    if (colon < 0 && line.StartsWith("+"))
                    {
                        // a nested prefab as a child of the root (a button of a dialog...)
                        string child = new AssetFolder(folder).FindFile(line.Substring(1).Trim(), true);
                        if (child == null) { Debug.LogError(full + ":" + lineNo + ": no prefab '" + line + "'"); continue; }
                        Build(child, false)._transform.SetParent(go._transform, false);
                        continue;
                    }
                    if (colon < 0)
                    {
                        Type t = FindType(line);
                        if (t == null) { Debug.LogError(full + ":" + lineNo + ": unknown type '" + line + "'"); continue; }
                        if (typeof(StateMachineBehaviour).IsAssignableFrom(t))
                        {
                            Animator anim = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
                            anim.AddBehaviourType(t);
                            continue;
                        }
                        if (!typeof(Component).IsAssignableFrom(t)) { Debug.LogError(full + ":" + lineNo + ": '" + line + "' is not a component"); continue; }
                        last = go.AddComponent(t);
                        continue;
                    }
                    string key = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    try { SetMember(go, last, key, value, folder); }
                    catch (Exception e) { Debug.LogError(full + ":" + lineNo + ": " + e.Message); }
                }
                AutoFill(go);
                if (!shared) { if (previous != null) _cache[full] = previous; else _cache.Remove(full); }
                return go;
            }
            finally { Engine.BuildingTemplate--; }
        }

        internal static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type cached)) return cached;
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }   // the game's assembly loads on first use
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            IEnumerable<Assembly> ordered = asms.Where(a => a.GetName().Name == "Assembly-CSharp").Concat(asms.Where(a => a.GetName().Name != "Assembly-CSharp"));
            Type found = null;
            foreach (Assembly a in ordered)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                found = types.FirstOrDefault(x => x.FullName == name) ??
                        types.FirstOrDefault(x => x.Name == name && (typeof(Component).IsAssignableFrom(x) || typeof(ScriptableObject).IsAssignableFrom(x)));
                if (found != null) break;
            }
            _types[name] = found;
            return found;
        }

        // ---- field lines ----
        static void SetMember(GameObject go, Component last, string key, string value, string folder)
        {
            if (key.IndexOfAny(new[] { '.', '[' }) > 0) { SetPath(go, last, key, value, folder); return; }
            Component target = last != null && FindMember(last.GetType(), key) != null ? last : go._components.FirstOrDefault(c => FindMember(c.GetType(), key) != null);
            if (target == null)
            {
                switch (key)
                {
                    case "name": go.name = value; return;
                    case "tag": go.tag = value; return;
                    case "layer": go.layer = int.Parse(value, CultureInfo.InvariantCulture); return;
                    case "active": go._activeSelf = bool.Parse(value); return;
                }
                throw new ArgumentException("no component has a field '" + key + "'");
            }
            MemberInfo m = FindMember(target.GetType(), key);
            Type type = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                // an event wired in the editor: persistent calls as text (see Events/UnityEvent.cs)
                var ev = (Events.UnityEventBase)(m is FieldInfo fe ? fe.GetValue(target) : ((PropertyInfo)m).GetValue(target));
                ev.AddPersistentCalls(go, value);
                return;
            }
            object v = Convert(value, type, folder, go);
            if (m is FieldInfo fi) fi.SetValue(target, v); else ((PropertyInfo)m).SetValue(target, v);
        }

        // "List[i].Field.Field: value": a field inside a serialized plain class or list of them (a list grows to hold
        // index i, its new elements made with their default constructor)
        static void SetPath(GameObject go, Component last, string key, string value, string folder)
        {
            string[] parts = key.Split('.');
            string first = parts[0].Split('[')[0].Trim();
            object target = last != null && FindMember(last.GetType(), first) != null ? last : go._components.FirstOrDefault(c => FindMember(c.GetType(), first) != null);
            if (target == null) throw new ArgumentException("no component has a field '" + first + "'");
            for (int i = 0; i < parts.Length; i++)
            {
                string name = parts[i].Split('[')[0].Trim();
                MemberInfo m = FindMember(target.GetType(), name);
                if (m == null) throw new ArgumentException(target.GetType().Name + " has no field '" + name + "'");
                Type type = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
                Func<object> get = () => m is FieldInfo fg ? fg.GetValue(target) : ((PropertyInfo)m).GetValue(target);
                int bracket = parts[i].IndexOf('[');
                if (bracket > 0)
                {
                    int index = int.Parse(parts[i].Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                    var list = (IList)get();
                    Type e = type.GetGenericArguments()[0];
                    while (list.Count <= index) list.Add(Activator.CreateInstance(e));
                    if (i == parts.Length - 1) { list[index] = Convert(value, e, folder, go); return; }
                    target = list[index];
                    continue;
                }
                if (i == parts.Length - 1)
                {
                    object v = Convert(value, type, folder, go);
                    if (m is FieldInfo fi) fi.SetValue(target, v); else ((PropertyInfo)m).SetValue(target, v);
                    return;
                }
                target = get();
            }
        }

        static MemberInfo FindMember(Type t, string name)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(name, flags);
                if (f != null && !f.IsInitOnly) return f;
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) return p;
            }
            return null;
        }

        static object Convert(string text, Type type, string folder, GameObject root)
        {
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type e = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = text.Length == 0 ? new string[0] : text.Split(',').Select(s => s.Trim()).ToArray();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (string s in items) list.Add(Convert(s, e, folder, root));
                if (!type.IsArray) return list;
                Array arr = Array.CreateInstance(e, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (type == typeof(string)) return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
            {
                float[] n = text.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
                float g(int i, float d) { return i < n.Length ? n[i] : d; }
                if (type == typeof(Vector2)) return new Vector2(g(0, 0), g(1, 0));
                if (type == typeof(Vector3)) return new Vector3(g(0, 0), g(1, 0), g(2, 0));
                return new Color(g(0, 0), g(1, 0), g(2, 0), g(3, 1));
            }
            if (type == typeof(AnimationCurve))
            {
                // keyframes as "time, value, time, value, ..."
                float[] n = text.Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return new AnimationCurve(Enumerable.Range(0, n.Length / 2).Select(i => new Keyframe(n[2 * i], n[2 * i + 1])).ToArray());
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (text.Length == 0 || text == "null") return null;
                var assets = new AssetFolder(folder);
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go;
                    if (text == ".") go = root;
                    else if (text.StartsWith("~"))
                    {
                        // an object already in this prefab's tree (e.g. inside a nested prefab), by name
                        string name = text.Substring(1).Trim();
                        go = root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
                        if (go == null) throw new ArgumentException("no object '" + name + "' in " + root.name);
                    }
                    else if (text.StartsWith("+"))
                    {
                        // a nested prefab: a new child object of the root built from that prefab (its own copy)
                        string path = assets.FindFile(text.Substring(1).Trim(), true);
                        if (path == null) throw new FileNotFoundException("no prefab '" + text + "' in " + folder);
                        go = Build(path, false);
                        go._transform.SetParent(root._transform, false);
                    }
                    else
                    {
                        string path = assets.FindFile(text, true);
                        if (path == null) throw new FileNotFoundException("no prefab '" + text + "' in " + folder);
                        go = Build(path);
                    }
                    if (type == typeof(GameObject)) return go;
                    Component c = go.GetComponent(type);
                    if (c == null) throw new ArgumentException("'" + text + "' has no " + type.Name);
                    return c;
                }
                Object asset = assets.Load(text, type);
                if (asset == null) throw new FileNotFoundException("no asset '" + text + "' in " + folder);
                return asset;
            }
            throw new ArgumentException("cannot set a value of type " + type.Name + " from a prefab line");
        }

        // ---- auto-fill ----
        internal static void AutoFill(GameObject root)
        {
            var chain = new HashSet<Type>(root._components.Where(c => !(c is Transform)).Select(c => c.GetType()));
            foreach (Component c in root._components.ToArray()) AutoFill(c, chain);
        }

        static void AutoFill(Component c, HashSet<Type> chain)
        {
            if (c.GetType().Assembly == typeof(Object).Assembly) return;   // the engine's own components: nothing to fill
            foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
            {
                Type t = f.FieldType;
                if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) continue;
                if ((Object)f.GetValue(c) != null) continue;
                if (t != typeof(GameObject) && (t.IsAbstract || chain.Contains(t))) continue;
                // Unity leaves an unassigned reference field null, but this stub makes a new child
                // object here and points the field at it.
                var child = new GameObject(f.Name);
                child._transform.SetParent(c.transform, false);
                if (t == typeof(GameObject)) { f.SetValue(c, child); continue; }
                Component added = child.AddComponent(t);
                f.SetValue(c, added);
                var sub = new HashSet<Type>(chain) { t };
                foreach (Component cc in child._components.ToArray()) if (!(cc is Transform)) sub.Add(cc.GetType());
                foreach (Component cc in child._components.ToArray()) AutoFill(cc, sub);
            }
        }
    }
}

// Stand-in for UnityEngine.Events (UnityAction delegates and UnityEvent): Invoke calls the persistent calls (those a
// scene or prefab wires: a target object, a method name and an optional object argument, copied and re-pointed by
// Instantiate like any serialized field) and then the listeners added at run time, in the order they were added.
// A persistent call's method takes no argument, the object argument, or the event's own argument.
// A stand-in prefab wires calls as text (AddPersistentCalls): "Type.Method", "Type.Method(.)" or "Type.Method(name)",
// several separated by ';'. The target is the component of that type on the event's object or its nearest parent
// holding one, found when the event fires (the prefab may be built before the one it is put under); "." passes the
// event's object, a number or true/false or "text" that value, a name the object of that name in the same tree.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object objectArgument;
        public bool hasObjectArgument;
        // wired as text: resolved when the event fires
        public GameObject owner;
        public string targetType;
        public string argumentName;

        internal Object Target()
        {
            if (target != null || owner == null) return target;
            for (Transform t = owner.transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(targetType);
                if (c != null) return c;
            }
            return null;
        }

        internal object Argument()
        {
            if (argumentName == null) return objectArgument;
            if (argumentName == ".") return owner;
            if (int.TryParse(argumentName, out int i)) return i;   // Unity's int/float/bool/string arguments
            if (float.TryParse(argumentName, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x)) return x;
            if (bool.TryParse(argumentName, out bool b)) return b;
            if (argumentName.Length >= 2 && argumentName[0] == '"' && argumentName[argumentName.Length - 1] == '"') return argumentName.Substring(1, argumentName.Length - 2);
            foreach (Transform t in owner.transform.root.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == argumentName) return t.gameObject;
            }
            return null;
        }
    }

    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<System.Delegate> _listeners = new List<System.Delegate>();

        // wires persistent calls from the text of a stand-in prefab line (format at the top)
        internal void AddPersistentCalls(GameObject owner, string text)
        {
            foreach (string part in text.Split(';'))
            {
                string call = part.Trim();
                if (call.Length == 0) continue;
                string argument = null;
                int open = call.IndexOf('(');
                if (open >= 0)
                {
                    argument = call.Substring(open + 1, call.LastIndexOf(')') - open - 1).Trim();
                    call = call.Substring(0, open).Trim();
                    if (argument.Length == 0) argument = null;
                }
                int dot = call.LastIndexOf('.');
                m_PersistentCalls.Add(new PersistentCall
                {
                    owner = owner,
                    targetType = call.Substring(0, dot),
                    methodName = call.Substring(dot + 1),
                    argumentName = argument,
                    hasObjectArgument = argument != null
                });
            }
        }

        protected void AddDelegate(System.Delegate call)
        {
            if (call != null) _listeners.Add(call);
        }

        // a delegate equal to the given one (same target and method) is taken out, the last added first
        protected void RemoveDelegate(System.Delegate call)
        {
            int i = _listeners.LastIndexOf(call);
            if (i >= 0) _listeners.RemoveAt(i);
        }

        // the run-time listeners only; the persistent calls stay
        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                Object target = call.Target();
                if (target == null || string.IsNullOrEmpty(call.methodName)) continue;
                object[] args = call.hasObjectArgument ? new object[] { call.Argument() } : eventArgs;
                MethodInfo method = FindMethod(target.GetType(), call.methodName, args);
                if (method == null)
                {
                    Debug.LogError("UnityEvent: no method " + target.GetType().Name + "." + call.methodName + " taking " + args.Length + " argument(s)");
                    continue;
                }
                try { method.Invoke(target, method.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        static MethodInfo FindMethod(System.Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (System.Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly).Where(m => m.Name == name))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == args.Length && ps.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok)) return m;
                }
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly).Where(m => m.Name == name))
                {
                    if (m.GetParameters().Length == 0) return m;
                }
            }
            return null;
        }

        // a copy, so a listener may add or remove listeners while the event fires
        protected System.Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (System.Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (System.Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

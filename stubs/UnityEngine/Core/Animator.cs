// Stand-in for UnityEngine.Animator (+ AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController,
// AnimatorOverrideController, AnimationClip, the legacy Animation component). No clips play: an animation completes
// at once. The rule, per animator (one layer, "Base Layer"):
//  - When the animator starts running (its object becomes active; again after each re-activation) it is in
//    entryState ("Idle"), and its behaviours get OnStateEnter for it.
//  - SetTrigger(T) (or Play(S)) takes the animator to T's state on its next frame: the state named by a
//    "T>State" entry of triggerStates, else the state named T (a "T>" entry: the controller has no trigger T, which
//    does nothing). Parameters (bool/int/float) are only kept.
//  - A state reached by a trigger has completed by the frame after: the animator then moves to its follow state:
//    the "State>Next" entry of followStates (default: Outro>Idle_Out, the dialogs' closing state that
//    OverlayUIDialog checks), else back to entryState (ConversationDialog expects "Idle" after "Intro"). Follow
//    states and the entry state stay until the next trigger.
//  - One move per frame; triggers wait in order. A move from A to B makes B current first, then calls every
//    behaviour's OnStateExit(A), then OnStateEnter(B) (so code run by the exit of "Outro" sees "Idle_Out").
//  - The StateMachineBehaviours are named by type in behaviourTypes (a prefab line naming one adds it); each animator
//    makes its own instances, and new ones once its object has been deactivated (as Unity's do). entryState, triggerStates and followStates can be set by prefab lines.
//  - A behaviour's serialized field set in the controller asset: a "Type.field=value" entry of behaviourFields (a
//    prefab line, e.g. "behaviourFields: AnimationCallback.StateName=Outro"), applied to each new instance.
//  - SetTrigger on an animator that is not active in the hierarchy is ignored (Unity's does nothing either).
//  - Clip events: a "State>Method" entry of stateEvents (a prefab line) calls Method on the object's behaviours
//    (each that has it, as Unity's animation events do) when that state's clip completes, entries in order.
//  - A state named in hideStates (a prefab line) has a clip that keys the object's "Is Active" off: when the clip
//    completes, the object is set inactive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Animations;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        public string entryState = "Idle";
        public List<string> triggerStates = new List<string>();
        public List<string> followStates = new List<string> { "Outro>Idle_Out" };
        public List<string> behaviourTypes = new List<string>();
        public List<string> stateEvents = new List<string>();
        public List<string> behaviourFields = new List<string>();
        public List<string> hideStates = new List<string>();
        [SerializeField] RuntimeAnimatorController _controller;

        [NonSerialized] List<StateMachineBehaviour> _behaviours;
        [NonSerialized] Dictionary<int, object> _params;
        [NonSerialized] List<int> _triggers;
        [NonSerialized] string _current;
        [NonSerialized] bool _completes;
        [NonSerialized] int _lastTick = -10;

        public RuntimeAnimatorController runtimeAnimatorController { get { return _controller; } set { _controller = value; } }

        public static int StringToHash(string name)
        {
            int h = Crc32(name);
            _names[h] = name;
            return h;
        }
        static int Crc32(string s)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }
        static string NameOf(int hash) { return _names.TryGetValue(hash, out string n) ? n : hash.ToString(); }

        // ---- behaviours ----
        internal void AddBehaviourType(Type t) { behaviourTypes.Add(t.FullName); _behaviours = null; }
        internal void DropBehaviours() { _behaviours = null; }
        List<StateMachineBehaviour> Behaviours
        {
            get
            {
                if (_behaviours == null)
                {
                    _behaviours = behaviourTypes.Select(n => Prefab.FindType(n)).Where(t => t != null)
                        .Select(t => (StateMachineBehaviour)ScriptableObject.CreateInstance(t)).ToList();
                    foreach (string e in behaviourFields)
                    {
                        int dot = e.IndexOf('.'), eq = e.IndexOf('=');
                        if (dot <= 0 || eq < dot) continue;
                        foreach (StateMachineBehaviour b in _behaviours.Where(x => x.GetType().Name == e.Substring(0, dot)))
                        {
                            var f = b.GetType().GetField(e.Substring(dot + 1, eq - dot - 1), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                            if (f != null) f.SetValue(b, System.Convert.ChangeType(e.Substring(eq + 1), f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                }
                return _behaviours;
            }
        }
        public T GetBehaviour<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().FirstOrDefault(); }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().ToArray(); }

        // ---- parameters and triggers ----
        Dictionary<int, object> Params { get { return _params ?? (_params = new Dictionary<int, object>()); } }
        List<int> Triggers { get { return _triggers ?? (_triggers = new List<int>()); } }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            if (_gameObject == null || !_gameObject.activeInHierarchy) return;
            if (!Triggers.Contains(id)) Triggers.Add(id);
        }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Triggers.Remove(id); }
        public void SetBool(string name, bool value) { Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { Params[id] = value; }
        public void SetInteger(string name, int value) { Params[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { Params[id] = value; }
        public void SetFloat(string name, float value) { Params[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { Params[id] = value; }

        /// <summary>Goes to the state on the next frame, as a trigger leading to it would.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (_gameObject == null || !_gameObject.activeInHierarchy) return;
            Triggers.Add(StringToHash("\u0001play:" + NameOf(stateNameHash)));
        }

        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public void SetLayerWeight(int layerIndex, float weight) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(_current ?? entryState, !_completes); }

        AnimatorStateInfo Info(string state, bool done)
        {
            return new AnimatorStateInfo
            {
                m_Name = state,
                m_ShortNameHash = StringToHash(state),
                m_NormalizedTime = done ? 1f : 0f,
            };
        }

        // ---- the frame ----
        static string Lookup(List<string> map, string key)
        {
            foreach (string e in map)
            {
                int i = e.IndexOf('>');
                if (i > 0 && e.Substring(0, i).Trim() == key) return e.Substring(i + 1).Trim();
            }
            return null;
        }

        internal void Tick()
        {
            int frame = Engine.Frame;
            bool fresh = _current == null || _lastTick != frame - 1;
            _lastTick = frame;
            if (fresh)
            {
                _current = entryState;
                _completes = false;
                foreach (StateMachineBehaviour b in Behaviours.ToArray()) Call(() => b.OnStateEnter(this, Info(_current, false), 0));
            }
            else if (_completes)
            {
                _completes = false;
                FireEvents(_current);
                string done = _current;
                Move(Lookup(followStates, _current) ?? entryState);
                if (hideStates.Contains(done)) _gameObject.SetActive(false);
                return;
            }
            if (Triggers.Count > 0)
            {
                int t = Triggers[0];
                Triggers.RemoveAt(0);
                string name = NameOf(t);
                string state = name.StartsWith("\u0001play:") ? name.Substring(6) : Lookup(triggerStates, name) ?? name;
                if (state.Length == 0) return;   // a "T>" entry: the controller has no trigger T
                Move(state);
                _completes = true;
            }
        }

        void FireEvents(string state)
        {
            foreach (string e in stateEvents.ToArray())
            {
                int i = e.IndexOf('>');
                if (i <= 0 || e.Substring(0, i).Trim() != state) continue;
                string method = e.Substring(i + 1).Trim();
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                {
                    var m = mb.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (m != null) Call(() => m.Invoke(mb, null));
                }
            }
        }

        void Move(string next)
        {
            string old = _current;
            _current = next;
            foreach (StateMachineBehaviour b in Behaviours.ToArray()) Call(() => b.OnStateExit(this, Info(old, true), 0));
            foreach (StateMachineBehaviour b in Behaviours.ToArray()) Call(() => b.OnStateEnter(this, Info(next, false), 0));
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal int m_ShortNameHash;
        internal float m_NormalizedTime;

        public bool IsName(string name) { return name == m_Name || name == "Base Layer." + m_Name; }
        public int shortNameHash { get { return m_ShortNameHash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller) { }
    }

    public class AnimationClip : Object { }

    /// <summary>Holds the clips it was given (a placeholder controller loaded from a bundle holds none).</summary>
    public class RuntimeAnimatorController : Object
    {
        internal List<AnimationClip> _clips = new List<AnimationClip>();
        public virtual AnimationClip[] animationClips { get { return _clips.ToArray(); } }
    }

    /// <summary>The clips of the controller it overrides, each replaceable by name or by clip.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly List<KeyValuePair<AnimationClip, AnimationClip>> _overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        RuntimeAnimatorController _base;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _base; }
            set
            {
                _base = value;
                _overrides.Clear();
                if (value != null)
                    foreach (AnimationClip c in value.animationClips) _overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, null));
            }
        }
        public override AnimationClip[] animationClips { get { return _overrides.Select(p => p.Value ?? p.Key).ToArray(); } }

        public AnimationClip this[string name]
        {
            get { int i = _overrides.FindIndex(p => p.Key != null && p.Key.name == name); return i < 0 ? null : _overrides[i].Value; }
            set
            {
                int i = _overrides.FindIndex(p => p.Key != null && p.Key.name == name);
                if (i >= 0) _overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(_overrides[i].Key, value);
            }
        }
    }

    /// <summary>The legacy Animation component: plain (nothing plays).</summary>
    public class Animation : Behaviour { }
}

namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable { }
}

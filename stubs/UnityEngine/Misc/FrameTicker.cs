// Stand-in helper (no Unity counterpart): a hidden object whose Update runs the per-frame steps of the plugin and
// engine stand-ins that are not MonoBehaviours themselves (LeanTween's tweens, NavMeshAgent moves), as their
// own managers do in Unity. A step returning false is dropped.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class FrameTicker : MonoBehaviour
    {
        static FrameTicker s_instance;
        readonly List<Func<bool>> _steps = new List<Func<bool>>();

        internal static void Add(Func<bool> step)
        {
            if (s_instance == null)
            {
                var go = new GameObject("~FrameTicker");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<FrameTicker>();
            }
            s_instance._steps.Add(step);
        }

        private void Update()
        {
            foreach (Func<bool> step in _steps.ToArray())
            {
                bool keep;
                try { keep = step(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) _steps.Remove(step);
            }
        }
    }
}

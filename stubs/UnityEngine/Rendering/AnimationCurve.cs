// Stand-in for UnityEngine.AnimationCurve and Keyframe: Evaluate interpolates linearly between the keys (tangents are
// not modelled), holding the first/last value outside them; an empty curve gives 0.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        List<Keyframe> _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys.OrderBy(k => k.time).ToList();
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (_keys.Count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            for (int i = 1; i < _keys.Count; i++)
            {
                Keyframe a = _keys[i - 1], b = _keys[i];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    // Unity gives keys made with this two-argument Keyframe flat tangents and
                    // eases between them, while this stub draws a straight line; curves made by
                    // Linear match Unity.
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * ((time - a.time) / span);
                }
            }
            return _keys[_keys.Count - 1].value;
        }
    }
}

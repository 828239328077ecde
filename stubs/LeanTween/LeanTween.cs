// Stand-in for the LeanTween plugin (LeanTween, LTDescr, LeanTweenType): a tween runs over its time in game time,
// one step per frame (driven like LeanTween's own hidden object), calling its update callback with the eased value
// and its complete callback at the end; a tween on an object that is gone stops.
using System;
using UnityEngine;

/// <summary>
/// Only three ease types exist in this stub; LeanTween's enum has many more, such as easeInOutQuad.
/// </summary>
public enum LeanTweenType { linear, easeInCubic, easeOutCubic }

public class LTDescr
{
    internal float _time;
    internal float _elapsed;
    internal GameObject _target;
    internal bool _hasTarget;
    internal LeanTweenType _ease = LeanTweenType.linear;
    internal Action<float> _apply;       // takes the eased progress 0..1
    internal Action<float> _onUpdateFloat;
    internal Action<Color> _onUpdateColor;
    internal Action _onComplete;

    public LTDescr setEase(LeanTweenType easeType)
    {
        _ease = easeType;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        _onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        _onUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        _onComplete = onComplete;
        return this;
    }

    internal static float Ease(LeanTweenType ease, float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
            default: return t;
        }
    }

    // one frame of the tween; false once it has ended
    internal bool Step()
    {
        if (_hasTarget && _target == null) return false;
        _elapsed += Time.deltaTime;
        float t = _time <= 0f ? 1f : Mathf.Clamp01(_elapsed / _time);
        _apply(Ease(_ease, t));
        if (t < 1f) return true;
        if (_onComplete != null) _onComplete();
        return false;
    }
}

public class LeanTween
{
    static LTDescr Start(GameObject target, float time, Action<LTDescr, float> apply)
    {
        var d = new LTDescr { _time = time, _target = target, _hasTarget = !ReferenceEquals(target, null) };
        d._apply = p => apply(d, p);
        FrameTicker.Add(d.Step);
        return d;
    }

    public static LTDescr value(float from, float to, float time)
    {
        return Start(null, time, (d, p) =>
        {
            if (d._onUpdateFloat != null) d._onUpdateFloat(from + (to - from) * p);
        });
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        return Start(gameObject, time, (d, p) =>
        {
            if (d._onUpdateColor != null) d._onUpdateColor(new Color(from.r + (to.r - from.r) * p, from.g + (to.g - from.g) * p, from.b + (to.b - from.b) * p, from.a + (to.a - from.a) * p));
        });
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localEulerAngles;
        return Start(gameObject, time, (d, p) =>
        {
            gameObject.transform.localEulerAngles = Vector3.Lerp(from, to, p);
        });
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Quaternion from = gameObject.transform.localRotation;
        return Start(gameObject, time, (d, p) =>
        {
            gameObject.transform.localRotation = from * Quaternion.AngleAxis(add * p, axis);
        });
    }
}

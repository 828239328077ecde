/*
 * Relays an animation-complete call as an OnComplete event carrying the GameObject passed in.
 */
using System;
using UnityEngine;

public class AnimationCompleteEvent : MonoBehaviour
{
    public event Action<GameObject> OnComplete;
    public void OnAnimationComplete(GameObject go) {
        if (OnComplete != null) OnComplete(go);
    }
}

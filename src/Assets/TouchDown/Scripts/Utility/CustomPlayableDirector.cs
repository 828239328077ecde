/*
 * Wraps a PlayableDirector and raises OnGraphComplete once when it sits paused at time zero with
 * an asset set, then clears the asset; GetDirector re-arms the check, so each playback started
 * through it can report completion.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class CustomPlayableDirector : MonoBehaviour
{
    public event Action OnGraphComplete;

    private PlayableDirector m_director;
    private bool finished = false;

    public void Reset() {
        finished = false;
        if (m_director == null) m_director = GetComponent<PlayableDirector>();
    }

    public PlayableDirector GetDirector() {
        Reset();
        return m_director; 
    }

    public void Update()
    {
        if (m_director != null && m_director.state == PlayState.Paused && m_director.playableAsset != null && m_director.time == 0 && !finished) {
            m_director.playableAsset = null;
            finished = true;
            if (OnGraphComplete != null) OnGraphComplete();
        }
            
    }
}

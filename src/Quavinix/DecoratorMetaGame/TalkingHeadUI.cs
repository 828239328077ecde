/*
 * Eases a character between a talking look, with full color and scale, and a faded look.
 * SetTalkingState records start and end values when the state flips and starts a per-frame action.
 * OnEase advances an in-out quadratic envelope, blends color and scale by it, and removes itself
 * at the end. Reset stops any running ease.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using System;
using UnityEngine;
using UnityEngine.UI;
using static Quavinix.EasingUtil;

public class TalkingHeadUI
{
    public string CurrentPose = String.Empty;
    public TalkingHeadUIModel Model;

    public GameObject CharacterObject;
    public Animator CharacterAnimator;
    public Transform AnchorTransform;

    public bool TransitionTo = true;
    public GameObject UIObject;
    public Animator UIAnimator;
    public bool UIExtended;

    // Scale/color easing
    private bool _isTalking = true;
    /// <summary>
    /// Maps elapsed time onto a 0 to 1 blend over the transition time.
    /// </summary>
    private Envelope _transitionEnvelope;
    private float _currentTime;
    /// <summary>
    /// Non-null while an ease runs; the same action is reused if the state flips mid-ease.
    /// </summary>
    private UpdateableAction _updateAction;
    private Renderer[] _characterRenderers;
    private Color _startingColor;
    private Color _endingColor;
    private Vector3 _startingScale;
    private Vector3 _endingScale;

    public void Reset()
    {
        if (_updateAction != null)
        {
            Updater.RemoveAction(_updateAction);
        }
        _updateAction = null;
    }

    public void SetTalkingState(bool isTalking, float fadedScaleValue, Color fadedColor, float transitionTime)
    {
        // Calls that repeat the current state do nothing; since the state starts true, a first
        // call with true is ignored.
        if (_isTalking != isTalking)
        {
            _isTalking = !_isTalking;

            if (_isTalking)
            {
                _startingColor = fadedColor;
                _endingColor = Color.white;
                _startingScale = new Vector3(fadedScaleValue, fadedScaleValue, fadedScaleValue);
                _endingScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                _startingColor = Color.white;
                _endingColor = fadedColor;
                _startingScale = new Vector3(1f, 1f, 1f);
                _endingScale = new Vector3(fadedScaleValue, fadedScaleValue, fadedScaleValue);
            }

            _transitionEnvelope = new Envelope(Quavinix.EasingUtil.Type.InOutQuad, 0, 1.0d, (double) transitionTime);
            _currentTime = 0.0f;
            // A flip during an ease restarts time from zero with the new endpoints, but keeps the
            // running action.
            if (_updateAction == null)
            {
                _updateAction = Updater.ExecuteUntilRemoved(OnEase);
            }
            // Renderers are gathered again at each flip, so children added later are included.
            _characterRenderers = CharacterObject.GetComponentsInChildren<Renderer>();
        }
    }

    private void OnEase()
    {
        float val = 1f;

        _currentTime += Time.deltaTime;
        if (_currentTime >= _transitionEnvelope.Duration)
        {
            // At or past the duration the action is removed and val stays 1, which snaps the
            // character to the end values.
            Updater.RemoveAction(_updateAction);
            _updateAction = null;
        }
        else
        {
            // Clamped so the blend never exceeds the end values.
            val = Math.Min(1f, (float) _transitionEnvelope.Process(_currentTime));
        }

        // Color
        Color newcolor = _startingColor + ((_endingColor - _startingColor) * val);
        foreach (var rend in _characterRenderers)
        {
            foreach (var mat in rend.materials)
            {
                mat.SetColor("_Color", newcolor);
            }
        }

        // Scale
        Vector3 newscale = _startingScale + ((_endingScale - _startingScale) * val);
        // Example: a fadedScaleValue of 0.8, fading out at val 0.5, gives a scale of 0.9.
        CharacterObject.transform.localScale = newscale;
    }
}

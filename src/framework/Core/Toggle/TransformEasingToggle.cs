/*
 * Animates a Transform as the action of an ActionToggle. Once its trigger toggles are all true, it
 * eases the enabled effects over the envelope's duration and then reports completion, so Value
 * turns true. Each Ease method turns on one effect and captures its start state from Target when
 * called. Each frame, ProcessEasement applies the enabled effects in a fixed order, and the last
 * frame snaps position, scale and rotation to their targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
public class TransformEasingToggle : ActionToggle 
{
	public Transform Target { get; private set; }
	public RectTransform RectTarget { get; private set; }

	public EasingUtil.Envelope Envelope { get; private set; }
	
	private System.Action _animDoneCallback;
	private double _currentTime;
	private UpdateableAction _updateAction;

	// Flags.
	private bool 	_easePosition;
	private Vector3 	_oldPos;
	private Vector3 	_newPos;
	private Vector3 	_deltaPos;

	private bool _easeBezier;
	private BezierUtil.BezierEnvelope _bezier;

	private bool 	_easeScale;
	private Vector3 	_oldScale;
	private Vector3 	_newScale;
	private Vector3 	_deltaScale;

	private bool 	_easeZBasedScale;
	private float 	_deltaScalePerZ;

	private bool 	_easeFakePerspectiveShift;
	private float 	_deltaFakeShiftPerUnit;

	private bool 		_easeRotation;
	private Quaternion 	_oldRotation;
	private Quaternion 	_newRotation;

	/// <summary>
	/// The base gets a null action and _action is set here, because the base reads _action only
	/// when StartAction runs.
	/// </summary>
	public TransformEasingToggle(Transform target, float duration, EasingUtil.Type easing, List<Toggle> list) : base(null, list)
	{
		Target = target;
		// The envelope is built with 0 and 1 as its end values, so its output serves directly as
		// the interpolation fraction.
		Envelope = new EasingUtil.Envelope(easing, 0, 1, duration);
		_action = StartAnimation;
		_easePosition = false;
	}

	public TransformEasingToggle(Transform target, float duration, EasingUtil.Type easing, params Toggle[] list) : base(null, list)
	{
		Target = target;
		Envelope = new EasingUtil.Envelope(easing, 0, 1, duration);
		_action = StartAnimation;
		_easePosition = false;
	}

	public void EaseWorldPosition(Vector3 newWorldPosition)
	{
		_easePosition = true;
		// The start position is read at this call, not when the animation begins, so call this
		// once Target is where the ease should start.
		_oldPos = Target.position;
		_newPos = newWorldPosition;
		_deltaPos = _newPos - _oldPos;
	} //EaseWorldPosition

	public void EaseScale(Vector3 newScale)
	{
		_easeScale = true;
		_oldScale = Target.localScale;
		_newScale = newScale;
		_deltaScale = _newScale - _oldScale;
	}

	public void EaseScaleBasedOnZ(float deltaScalePerZ)
	{
		_easeZBasedScale = true;
		// The z-based effects measure movement from this position, replacing any start position
		// captured earlier.
		_oldPos = Target.position;
		// A start scale already captured by EaseScale is kept; calling EaseScale afterwards
		// overwrites this one.
		if (!_easeScale)
		{
			_oldScale = Target.localScale;
		}
		_deltaScalePerZ = deltaScalePerZ;
	}
	
	public void EaseFakePerspectiveShift(float deltaFakeShiftPerUnit)
	{
		_easeFakePerspectiveShift = true;

		// Determine the offset per unit, when moving up the screen.
		// In other words, à point moving straight up will move 'left' by this amount per unit.
		_deltaFakeShiftPerUnit = deltaFakeShiftPerUnit;
	}

	public void EaseWorldRotation(Quaternion newWorldRotation)
	{
		_easeRotation = true;
		_oldRotation = Target.rotation;
		_newRotation = newWorldRotation;
	}

	public void EaseBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		_easeBezier = true;
		// The curve shares the envelope's easing type and duration, so it follows the same timing
		// as the other effects.
		_bezier = new BezierUtil.BezierEnvelope(Envelope.Type, Envelope.Duration, p0, p1, p2, p3);
	}

	void StartAnimation(System.Action callback) 
	{	
		_animDoneCallback = callback;
		_action = StartAnimation;	// Reset the action.
		_currentTime = 0;

		// We call it at the beginning, so we don't skip a frame when the action first starts.
		ProcessEasement();
		// This update runs every frame until OnEase removes it after the duration.
		_updateAction = Updater.ExecuteUntilRemoved(OnEase);
	}

	private void OnEase()
    {
		// Determine where we stand in easement.
		_currentTime += Time.deltaTime;
		ProcessEasement();

		// Only the linear position, scale and rotation targets are snapped below; Bezier and
		// z-based effects keep their last processed values.
		if (_currentTime >= Envelope.Duration)
		{
			Updater.RemoveAction(_updateAction);
			_updateAction = null;

			// Unity's bool test on Target is false for a destroyed object as well as for null.
			if (_easePosition && Target)
			{
				Target.position = _newPos;
			}
			if (_easeScale && Target)
			{
				Target.localScale = _newScale;
			}
			if (_easeRotation && Target)
			{
				Target.rotation = _newRotation;
			}

			_animDoneCallback();
		}
    }

	private void ProcessEasement()
	{
		// Clamp the easing value.
		float easeValue = Math.Min(1.0f, (float)(Envelope.Process(_currentTime)));
		
		// Apply easing to position.
		if (_easePosition && Target != null)
		{
			// With start (0,0,0), target (10,0,0) and ease value 0.25, the position becomes
			// (2.5,0,0).
			Target.position = _oldPos + (_deltaPos * easeValue);
		}

		// Apply easing to scale.
		if (_easeScale && Target != null)
		{
			Target.localScale = _oldScale + (_deltaScale * easeValue);
		}
		
		if (_easeZBasedScale && Target != null)
		{
			// With start z 5, current z 3 and 0.1 per unit, the multiplier is 1 + 2 × 0.1 = 1.2.
			float multiplier = 1f + (_oldPos.z - Target.position.z) * _deltaScalePerZ;
			// With EaseScale on, the multiplier scales this frame's freshly eased scale; otherwise
			// it scales the captured start scale, so it never compounds across frames.
			Vector3 baseScale = _easeScale ? Target.localScale : _oldScale;
			Target.localScale = baseScale * multiplier;
		}
		
		// Apply rotation.
		if (_easeRotation && Target != null)
		{
			// Slerp takes the clamped ease value, so rotation never passes the target.
			Target.rotation = Quaternion.Slerp(_oldRotation, _newRotation, easeValue);
		}

		if (_easeBezier && Target != null)
		{
			// The Bezier envelope takes raw elapsed time and overrides the linear position set
			// above when both are on.
			Target.position = _bezier.Process(_currentTime);
		}
		
		if (_easeFakePerspectiveShift)
		{
			// Figure out the direction we're heading.
			Vector3 heading = new Vector3(Target.position.x, Target.position.y, 0);
			// The heading points from the world origin toward the target's x,y position; at the
			// origin, Normalize yields a zero vector, so no shift is applied.
			heading.Normalize();

			// Calculate the offset.
			float distance = (_oldPos.z - Target.position.z) * _deltaFakeShiftPerUnit;

			// Apply the offset.
			Target.position = Target.position + distance*heading;
		}
	}
}
}

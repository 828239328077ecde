/*
 * Calls a callback once a given number of seconds has passed, adding Time.deltaTime on each frame
 * of an Updater action until the total reaches Delay.
 */
using System;
using UnityEngine;

namespace Quavinix
{
public class DelayToggle : Toggle
{
	public float Delay { get; private set; }

	private System.Action _animDoneCallback;
	private double _currentTime;
	private UpdateableAction _updateAction;
	
	public DelayToggle(float delay)
	{
		Delay = delay;
	}

	public DelayToggle(float delay, params Toggle[] list) 
	{
		Delay = delay;
	}

	public void StartDelay(System.Action callback) 
	{
		// Restarting removes any countdown still running, so only the latest callback can fire.
		if (_updateAction != null)
			Updater.RemoveAction( _updateAction );
		_animDoneCallback = callback;
		_currentTime = 0;
		_updateAction = Updater.ExecuteUntilRemoved(OnUpdateDelay);
	}

	private void OnUpdateDelay()
    {
		// Determine where we stand in easement.
		_currentTime += Time.deltaTime;
		// With Delay 0.5 and 0.2-second frames, the total is 0.4 after two frames, so the callback
		// fires on the third frame, at 0.6.
		if (_currentTime >= Delay)
		{
			Updater.RemoveAction( _updateAction );
			_updateAction = null;
			_animDoneCallback();
		}
    }

    protected override void Evaluate()
	{

	}
}
}

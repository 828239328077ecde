/*
 * Becomes true only after an asynchronous action reports completion. The given toggles are
 * combined in an AndToggle. Once that group is true, StartAction is scheduled on the Updater and
 * passes OnActionComplete to the action as its completion callback, which then sets Value to true.
 */
using System;
using System.Collections.Generic;

namespace Quavinix
{
public class ActionToggle : BoolToggle
{
	/// <summary>
	/// _action is read only when StartAction runs, not in the constructor, so a subclass may pass
	/// null to the base and assign it afterwards.
	/// </summary>
	protected System.Action<System.Action> _action;
	protected AndToggle AndTrigger { get; private set; }
	
	public bool Triggered { get; private set; }
	public bool Executing { get; private set; }
	
	public ActionToggle(System.Action<System.Action> action, List<Toggle> list) : base(false)
	{
		AndTrigger = new AndToggle(list);
		Construct(action);
	}
	
	public ActionToggle(System.Action<System.Action> action, params Toggle[] list) : base(false)
	{
		AndTrigger = new AndToggle(list);
		Construct(action);
	}
	
	protected void Construct(System.Action<System.Action> action)
	{
		_action = action;
		
		Triggered = false;
		Executing = false;

		// If the group is already true, the start is scheduled at once; otherwise the handler
		// waits for the group to turn true.
		if (AndTrigger)
		{
			Updater.ExecuteNextFrame(StartAction);
		}
		else
		{
			AndTrigger.ChangedEvent += OnTriggerChanged;
		}
	}

	protected void OnTriggerChanged(Toggle toggle)
	{
		if (!Triggered)
		{
			if (toggle.Value)
			{
				// Unsubscribing before scheduling keeps later flips of the group from starting the
				// action a second time.
				AndTrigger.ChangedEvent -= OnTriggerChanged;
				Updater.ExecuteNextFrame(StartAction);	
			}
		}
	}

	protected void StartAction()
	{
		Triggered = true;
		Executing = true;

		// Enter the action function.
		_action(OnActionComplete);
	}

	protected void OnActionComplete()
	{
		Executing = false;
		Value = true;
	}

	protected override void CustomDispose()
	{
		AndTrigger.ChangedEvent -= OnTriggerChanged;
		AndTrigger.Dispose();
		AndTrigger = null;
	}

}
}

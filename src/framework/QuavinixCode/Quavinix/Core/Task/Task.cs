/*
 * A unit of work with a status lifecycle. Start marks the task Executing and defers CustomExecute
 * to the next frame. The work ends through MarkAsFinished, which records the pending finishing
 * state, stops timing, sets FinishedFlag and raises FinishedEvent. Cancel and Fail set a
 * Cancelled, Failure or Skipped pending state and route through CustomTerminate. The base
 * CustomExecute finishes at once as Successful.
 */
using System;
using UnityEngine;

namespace Quavinix
{
	public class Task : ITask
	{
		public event Action<ITask> ProgressEvent;
		public event Action<ITask> FinishedEvent;
		
		/// <summary>
		/// The flag lets toggle logic observe completion; Reset turns it back to false.
		/// </summary>
		public BoolToggle FinishedFlag { get; protected set; }

		public string Name { get; protected set; }

		public TaskUtil.Status Status { get; protected set; }

		public TaskUtil.FinishingState FinishingState { get; protected set; }

		public string FinishingMessage { get; protected set; }

		public float Progress { get; protected set; }

		public float ProgressWeight { get; set; }

		public bool IsRequired { get; set; }

		public TaskUtil.TimingProfile Profile { get; protected set; }

		/// <summary>
		/// Holds the outcome that MarkAsFinished copies into FinishingState; Start sets it to
		/// Successful, and Cancel and Fail replace it.
		/// </summary>
		protected TaskUtil.FinishingState _pendingFinishingState;

		public Task( string name, bool required = true, float progressWeight = 1 )
		{
			Name = name;
			Status = TaskUtil.Status.ReadyToStart;
			FinishingState = TaskUtil.FinishingState.NotFinished;
			FinishingMessage = TaskUtil.STATE_NOT_FINISHED;
			_pendingFinishingState = TaskUtil.FinishingState.NotFinished;
			FinishedFlag = new BoolToggle( false );
			Progress = 0;
			ProgressWeight = progressWeight;
			IsRequired = required;
			Profile = new TaskUtil.TimingProfile();
		}

		public virtual void Start()
		{
			Profile.StartWaiting(); // Manually starting the waiting time profiler
			Profile.StartExecution(); // Dangerous: The timing is a little off here. But this is better than having a lot of wasted frames.
			Status = TaskUtil.Status.Executing;
			_pendingFinishingState = TaskUtil.FinishingState.Successful;
			// The deferred call re-checks Status, so a task cancelled or failed before the next
			// frame does not execute.
			Updater.ExecuteNextFrame( ExecuteIfStillExecuting );
		}

		private void ExecuteIfStillExecuting()
		{
			if ( Status == TaskUtil.Status.Executing )
			{
				CustomExecute();
			}
		}

		public virtual void Cancel()
		{
			// A ReadyToStart task finishes at once as Cancelled. Waiting and Executing tasks go
			// through CustomTerminate, whose base version also finishes them. Any other status,
			// including Finished, is ignored.
			switch ( Status )
			{
				case TaskUtil.Status.ReadyToStart:
				{
					Status = TaskUtil.Status.Cancelling;
					_pendingFinishingState = TaskUtil.FinishingState.Cancelled;
					MarkAsFinished();
					break;
				}
				case TaskUtil.Status.Waiting:
				{
					Status = TaskUtil.Status.Cancelling;
					_pendingFinishingState = TaskUtil.FinishingState.Cancelled;
					CustomTerminate( false );
					break;
				}
				case TaskUtil.Status.Executing:
				{
					Status = TaskUtil.Status.Cancelling;
					_pendingFinishingState = TaskUtil.FinishingState.Cancelled;
					CustomTerminate( true );
					break;
				}
			}
		}

		public virtual void Reset()
		{
			Status = TaskUtil.Status.ReadyToStart;
			FinishingState = TaskUtil.FinishingState.NotFinished;
			FinishingMessage = TaskUtil.STATE_NOT_FINISHED;
			_pendingFinishingState = TaskUtil.FinishingState.NotFinished;
			// Observers of the flag are notified if it was true.
			FinishedFlag.SetValue( false );
			Progress = 0f;

			CustomReset();
		}

		protected virtual void CustomExecute()
		{
			MarkAsFinished();
		}

		protected virtual void CustomTerminate( bool executing ) //executing is true if being Cancelled while executing, false if being Cancelled while waiting
		{
			MarkAsFinished();
		}

		protected virtual void CustomReset()
		{

		}

		protected void Fail( string errorMessage )
		{
			// A task not marked required ends as Skipped instead of Failure.
			TaskUtil.FinishingState failState = (IsRequired) ? TaskUtil.FinishingState.Failure : TaskUtil.FinishingState.Skipped;
			// Fail acts only while Waiting or Executing; calls in any other status are ignored.
			switch ( Status )
			{
				case TaskUtil.Status.Waiting:
				{
					Status = TaskUtil.Status.Failing;
					_pendingFinishingState = failState;
					CustomTerminate( false );
					break;
				}
				case TaskUtil.Status.Executing:
				{
					Status = TaskUtil.Status.Failing;
					_pendingFinishingState = failState;
					CustomTerminate( false );
					break;
				}
			}
		}

		protected void FireProgressEvent( float zeroToOne )
		{
			// The value is stored as given, with no clamping to the zero-to-one range.
			Progress = zeroToOne;
			if ( ProgressEvent != null )
			{
				ProgressEvent( this );
			}
		}
		
		protected void MarkAsFinished()
		{
			// Status is not checked here, so a second call raises FinishedEvent again; the flag is
			// set before the event, so handlers already see it true.
			Status = TaskUtil.Status.Finished;
			FinishingState = _pendingFinishingState;
			Profile.TaskFinished();
			FinishedFlag.SetValue(true);
			if (FinishedEvent != null)
			{
				FinishedEvent(this);
			}
		}

		public override string ToString()
		{
			// For example: "Load [Status:Executing, Finish:NotFinished]".
			return string.Format( "{0} [Status:{1}, Finish:{2}]", Name, Status, FinishingState );
		}
	}
}

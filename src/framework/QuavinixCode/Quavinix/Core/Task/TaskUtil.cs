/*
 * Holds the status and finishing-state enums and the message strings that Task uses. It also
 * defines a TimingProfile that splits a task's elapsed time into waiting and execution
 * milliseconds using one Stopwatch.
 */
namespace Quavinix
{
	public sealed class TaskUtil
	{
		public enum Status
		{
			ReadyToStart,
			Waiting,
			Executing,
			Failing,
			Skipping,
			Cancelling, // finishingState will be Cancelled
			Finished
		}
		public enum FinishingState
		{
			NotFinished,
			Successful,
			Failure,
			Skipped,
			ChildFailure,
			Cancelled
		}

		public static readonly string STATE_NOT_FINISHED = "Not Finished";
		public static readonly string STATE_SUCCESSFUL = "Successful";
		public static readonly string STATE_CANCELLED = "Cancelled";

		public class TimingProfile
		{
			public long WaitingMs { get; protected set; }

			public long ExecutionMs { get; protected set; }

			protected System.Diagnostics.Stopwatch _stopwatch;

			public TimingProfile()
			{
				WaitingMs = 0;
				ExecutionMs = 0;
			}

			public void StartWaiting()
			{
				// Starting again clears both totals and restarts timing from zero, reusing the
				// existing stopwatch.
				WaitingMs = 0;
				ExecutionMs = 0;
				if ( _stopwatch == null )
				{
					_stopwatch = new System.Diagnostics.Stopwatch();
				}
				else
				{
					_stopwatch.Reset();
				}
				_stopwatch.Start();
			}

			public void StartExecution()
			{
				// Start on a running Stopwatch keeps it running, so WaitingMs is the time since
				// StartWaiting.
				_stopwatch.Start();
				WaitingMs = _stopwatch.ElapsedMilliseconds;
			}

			public void TaskFinished()
			{
				if ( _stopwatch != null )
				{
					// Execution time is total minus waiting: 120 ms total with 20 ms waiting gives
					// 100. The stopwatch is then dropped, so a second call leaves the totals
					// unchanged.
					ExecutionMs = _stopwatch.ElapsedMilliseconds - WaitingMs;
					_stopwatch.Stop();
					_stopwatch = null;
				}
			}
		}
	}
}

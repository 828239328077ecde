using System;

namespace Quavinix
{
	/// <summary>
	/// A unit of work that is started, reports progress and finishes (successfully, failed, skipped or cancelled).
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Both events pass the task itself, so one handler can serve several tasks.
		/// </summary>
		event Action<ITask> ProgressEvent;
		event Action<ITask> FinishedEvent;

		BoolToggle FinishedFlag { get; }

		string Name { get; }

		TaskUtil.Status Status { get; }

		TaskUtil.FinishingState FinishingState { get; }

		float Progress { get; }

		float ProgressWeight { get; set; }

		void Start();

		void Cancel();

		void Reset();
	}
}

using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a subtask.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSubTaskModel
		{
			/// <summary>
			/// The subtask key.
			/// </summary>
			public DecoratorMetaSubTaskKeyModel SubTask = new DecoratorMetaSubTaskKeyModel();

			/// <summary>
			/// Optional sequence for completing the task.
			/// </summary>
			public string TaskCompleteSequenceKey = string.Empty;

			/// <summary>
			/// The cost to complete this sub task.
			/// </summary>
			public int Cost = 1;

			/// <summary>
			/// The list of tasks to unlock when this sub task is completed.
			/// </summary>
			public List<DecoratorMetaTaskKeyModel> UnlockTasks = new List<DecoratorMetaTaskKeyModel>();

			/// <summary>
			/// Mirrors the subtask key's text, so it follows SubTask's number.
			/// </summary>
			public string Key { get { return SubTask.Key; } }
		}
	}
}

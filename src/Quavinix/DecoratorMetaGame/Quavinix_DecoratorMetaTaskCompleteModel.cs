namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model to track completed tasks for saving and displaying UI.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaTaskCompleteModel
		{
			/// <summary>
			/// The task ID of the task sequence to complete.
			/// </summary>
			public DecoratorMetaTaskKeyModel TaskID = new DecoratorMetaTaskKeyModel();

			/// <summary>
			/// The subtask sequence to complete.
			/// </summary>
			public DecoratorMetaSubTaskKeyModel SubTaskID = new DecoratorMetaSubTaskKeyModel();

			/// <summary>
			/// How many stars were achieved to complete this task.
			/// </summary>
			public int Stars;

			/// <summary>
			/// What was high score achieved to complete this task.
			/// </summary>
			public int HighScore;

			/// <summary>
			/// What level achieved to complete this task (linear game types).
			/// </summary>
			public int LinearLevel;
		}
	}
}

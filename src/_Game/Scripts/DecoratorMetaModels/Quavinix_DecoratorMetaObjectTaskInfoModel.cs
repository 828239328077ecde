namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a zone object cycles of states.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaObjectTaskInfoModel
		{
			/// <summary>
			/// The zone and task key.
			/// </summary>
			public DecoratorMetaTaskKeyModel TaskValue = new DecoratorMetaTaskKeyModel();

			/// <summary>
			/// The subtask value.
			/// </summary>
			public DecoratorMetaSubTaskKeyModel SubTaskValue = new DecoratorMetaSubTaskKeyModel();

			/// <summary>
			/// The state to transition to when complete.
			/// </summary>
			public string AnchorName = string.Empty;

			/// <summary>
			/// The state to set for idle.
			/// </summary>
			public string IdleStateName = string.Empty;

			/// <summary>
			/// Joins task key and subtask key. For example, zone 2, task 5, subtask 3 gives
			/// "2.5.3". It is built on each read, so it follows field changes.
			/// </summary>
			public string Key { get { return string.Format("{0}.{1}", TaskValue.Key, SubTaskValue.Key); } }
		}
	}
}

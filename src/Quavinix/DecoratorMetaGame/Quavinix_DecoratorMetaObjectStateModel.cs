namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a zone object character set state.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaObjectStateModel
		{
			/// <summary>
			/// Starts empty, never null, when data does not set it.
			/// </summary>
			public string StateKey = string.Empty;
		}
	}
}

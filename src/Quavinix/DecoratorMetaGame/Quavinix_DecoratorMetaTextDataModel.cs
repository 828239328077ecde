namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for text key value store strings.
		/// </summary>
		[System.Serializable]
		public class TextDataModel
		{
			/// <summary>
			/// Both fields start empty, never null, when data does not set them.
			/// </summary>
			public string Key = string.Empty;
			public string Value = string.Empty;
		}
	}
}

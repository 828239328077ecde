using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for the UI of a talking head in a conversation.
		/// </summary>
		[System.Serializable]
		public class TalkingHeadUIModel
		{
			/// <summary>
			/// Side of the screen a talking head is shown on.
			/// </summary>
			public enum ScreenPosition
			{
				Left,
				Right
			}

			/// <summary>
			/// Key of the character shown.
			/// </summary>
			public string CharacterKey = string.Empty;

			/// <summary>
			/// The UI prefab holding the talking head.
			/// </summary>
			public string UIPrefab = string.Empty;

			/// <summary>
			/// Written to JSON as the member name. A talking head with no Position in its data goes
			/// on the left.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public ScreenPosition Position = ScreenPosition.Left;
		}
	}
}

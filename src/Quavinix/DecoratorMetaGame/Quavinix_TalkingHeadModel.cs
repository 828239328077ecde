using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for the state of a talking head during a dialogue line.
		/// </summary>
		[System.Serializable]
		public class TalkingHeadModel
		{
			/// <summary>
			/// Whether the talking head is shown.
			/// </summary>
			public enum CharacterState
			{
				Hidden,
				Visible
			}

			/// <summary>
			/// Key of the character.
			/// </summary>
			public string CharacterKey = string.Empty;

			/// <summary>
			/// Animation clip of the character's pose.
			/// </summary>
			public string CharacterPose = string.Empty;

			/// <summary>
			/// Written to JSON as the member name. A head with no State in its data stays Hidden.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public CharacterState State = CharacterState.Hidden;
		}
	}
}

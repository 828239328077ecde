namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a character that speaks in conversations.
		/// </summary>
		[System.Serializable]
		public class DialogueCharacterModel
		{
			/// <summary>
			/// The key for this character.
			/// </summary>
			public string Key = string.Empty;

			/// <summary>
			/// Name shown in the name banner.
			/// </summary>
			public string DisplayName = string.Empty;

			/// <summary>
			/// Colour of the character's text, as hex without the leading #.
			/// </summary>
			public string TextColor = string.Empty;

			/// <summary>
			/// Sprite of the name banner.
			/// </summary>
			public string BannerSpriteName = string.Empty;

			/// <summary>
			/// Sprite of the name banner when no talking head is shown.
			/// </summary>
			public string CinematicBannerSpriteName = string.Empty;

			/// <summary>
			/// The character's object shown in its talking head.
			/// </summary>
			public string CharacterObjKey = string.Empty;
		}
	}
}

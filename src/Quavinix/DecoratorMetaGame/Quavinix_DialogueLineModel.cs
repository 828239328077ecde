using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for one line of a conversation.
		/// </summary>
		[System.Serializable]
		public class DialogueLineModel
		{
			/// <summary>
			/// What happens when this line is done.
			/// </summary>
			public enum OnComplete
			{
				/// <summary>
				/// Written by name through the StringEnumConverter on OnCompleteBehavior, so
				/// renaming a member breaks existing data.
				/// </summary>
				AutoAdvance,
				ManualAdvance,
				HideUI
			}

			/// <summary>
			/// Key of the speaking character.
			/// </summary>
			public string CharacterKey = string.Empty;

			/// <summary>
			/// The text of this line (#PLAYER is replaced by the player's name).
			/// </summary>
			public string Text = string.Empty;

			/// <summary>
			/// Optional sequence to play with this line.
			/// </summary>
			public string SequenceName = string.Empty;

			/// <summary>
			/// Whether a task banner shows with this line.
			/// </summary>
			public bool ShowTaskBanner;

			/// <summary>
			/// The task banner to show.
			/// </summary>
			public TaskBannerModel TaskBanner = new TaskBannerModel();

			/// <summary>
			/// State of the left talking head during this line.
			/// </summary>
			public TalkingHeadModel LeftTalkingHead = new TalkingHeadModel();

			/// <summary>
			/// State of the right talking head during this line.
			/// </summary>
			public TalkingHeadModel RightTalkingHead = new TalkingHeadModel();

			/// <summary>
			/// Written to JSON as the member name. A line whose data leaves this field out
			/// auto-advances.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public OnComplete OnCompleteBehavior = OnComplete.AutoAdvance;
		}
	}
}

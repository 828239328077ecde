using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a conversation: its two talking heads and its lines.
		/// </summary>
		[System.Serializable]
		public class ConversationModel
		{
			/// <summary>
			/// The key for this conversation.
			/// </summary>
			public string Key = string.Empty;

			/// <summary>
			/// Whether the conversation UI hides when the last line is done.
			/// </summary>
			public bool HideUIOnComplete;

			/// <summary>
			/// Talking head shown on the left.
			/// </summary>
			public TalkingHeadUIModel LeftTalkingHead = new TalkingHeadUIModel();

			/// <summary>
			/// Talking head shown on the right.
			/// </summary>
			public TalkingHeadUIModel RightTalkingHead = new TalkingHeadUIModel();

			/// <summary>
			/// The lines of this conversation, in order.
			/// </summary>
			public List<DialogueLineModel> DialogueLines = new List<DialogueLineModel>();
		}
	}
}

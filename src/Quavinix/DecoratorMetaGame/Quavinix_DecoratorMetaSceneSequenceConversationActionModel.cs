namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for converation type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceConversationActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// The name of the conversation.
			/// </summary>
			public string ConversationName;

			/// <summary>
			/// Whether the dialogue needs manual controls to advance to the next bubble.
			/// </summary>
			public bool ManualAdvance;

			public DecoratorMetaSceneSequenceConversationActionModel()
			{
				ActionType 			= ActionTypes.Conversation;
				ConversationName 	= string.Empty;
				// Dialogue advances without manual controls unless this is set.
				ManualAdvance 		= false;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the conversation type and resets the
			/// conversation fields.
			/// </summary>
			public DecoratorMetaSceneSequenceConversationActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.Conversation;
				ConversationName 	= string.Empty;
				ManualAdvance 		= false;
			}


			public DecoratorMetaSceneSequenceConversationActionModel(DecoratorMetaSceneSequenceConversationActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing Conversation.
				ActionType 			= root.ActionType;
				ConversationName 	= root.ConversationName;
				ManualAdvance 		= root.ManualAdvance;
			}
		}
	}
}

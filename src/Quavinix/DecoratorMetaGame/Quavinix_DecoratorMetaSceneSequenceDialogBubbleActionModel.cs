namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for dialog bubble type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceDialogBubbleActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Key for the character to show the dialog above.
			/// </summary>
			public string TargetObjectKey;

			/// <summary>
			/// Text for the dialog.
			/// </summary>
			public string TextInfo;


			public DecoratorMetaSceneSequenceDialogBubbleActionModel()
			{
				ActionType 			= ActionTypes.DialogBubble;
				TargetObjectKey 	= string.Empty;
				TextInfo			= string.Empty;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the dialog bubble type and clears the
			/// text and target key.
			/// </summary>
			public DecoratorMetaSceneSequenceDialogBubbleActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.DialogBubble;
				TextInfo			= string.Empty;
				TargetObjectKey 	= string.Empty;
			}


			public DecoratorMetaSceneSequenceDialogBubbleActionModel(DecoratorMetaSceneSequenceDialogBubbleActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing DialogBubble.
				ActionType 			= root.ActionType;
				TextInfo			= root.TextInfo;
				TargetObjectKey 	= root.TargetObjectKey;
			}
		}
	}
}

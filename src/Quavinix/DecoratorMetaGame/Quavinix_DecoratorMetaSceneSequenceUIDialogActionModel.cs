namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for dialog type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceUIDialogActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Key for the dialog to specify when the action is run.
			/// </summary>
			public string DialogName;


			public DecoratorMetaSceneSequenceUIDialogActionModel()
			{
				ActionType 	= ActionTypes.UIDialog;
				DialogName 	= string.Empty;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the UI dialog type and clears the
			/// dialog name.
			/// </summary>
			public DecoratorMetaSceneSequenceUIDialogActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.UIDialog;
				DialogName 			= string.Empty;
			}

			public DecoratorMetaSceneSequenceUIDialogActionModel(DecoratorMetaSceneSequenceUIDialogActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing UIDialog.
				ActionType 	= root.ActionType;
				DialogName 	= root.DialogName;
			}
		}
	}
}

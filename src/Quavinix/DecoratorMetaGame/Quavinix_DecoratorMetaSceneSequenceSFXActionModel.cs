namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for sfx type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceSFXActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{

			/// <summary>
			/// Key for the character to play the sfx.
			/// </summary>
			public string TargetObjectKey;

			public DecoratorMetaSceneSequenceSFXActionModel()
			{
				ActionType 			= ActionTypes.SFX;
				TargetObjectKey 	= string.Empty;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the sfx type and clears the target key.
			/// </summary>
			public DecoratorMetaSceneSequenceSFXActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.SFX;
				TargetObjectKey 	= string.Empty;
			}

			public DecoratorMetaSceneSequenceSFXActionModel(DecoratorMetaSceneSequenceSFXActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing SFX.
				ActionType 			= root.ActionType;
				TargetObjectKey 	= root.TargetObjectKey;

			}
		}
	}
}

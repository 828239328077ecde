namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for vfx type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceVFXActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// The anchor to use to display the vfx.
			/// </summary>
			public string TargetAnchor;

			/// <summary>
			/// How long to display the vfx before destroying it.
			/// </summary>
			public float TimeToLive;

			/// <summary>
			/// Key for the character that will display the vfx.
			/// </summary>
			public string TargetObjectKey;

			/// <summary>
			/// Text info for the vfx such as the +50 floaters.
			/// </summary>
			public string TextInfo;

			public DecoratorMetaSceneSequenceVFXActionModel()
			{
				ActionType 			= ActionTypes.VFX;
				TargetObjectKey 	= string.Empty;
				TextInfo 			= string.Empty;
				TargetAnchor 		= string.Empty;
				// A new vfx action has a time to live of 1.0.
				TimeToLive 			= 1.0f;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the vfx type and clears the text and
			/// target key.
			/// </summary>
			public DecoratorMetaSceneSequenceVFXActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.VFX;
				TextInfo 			= string.Empty;
				TargetObjectKey 	= string.Empty;
			}

			public DecoratorMetaSceneSequenceVFXActionModel(DecoratorMetaSceneSequenceVFXActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing VFX.
				ActionType 			= root.ActionType;
				TextInfo 			= root.TextInfo;
				TargetObjectKey 	= root.TargetObjectKey;
				TargetAnchor 		= root.TargetAnchor;
				TimeToLive 			= root.TimeToLive;
			}
		}
	}
}

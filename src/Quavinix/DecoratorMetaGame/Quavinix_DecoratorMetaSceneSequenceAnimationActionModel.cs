namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for animation type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceAnimationActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Key for the target animation to play.
			/// </summary>
			public string AnimationKey;

			/// <summary>
			/// Key for the character to play the animation on.
			/// </summary>
			public string TargetObjectKey;

			/// <summary>
			/// Optional.  If the animation needs to be placed on a specific layer.
			/// </summary>
			public string AnimationLayer;

			/// <summary>
			/// Optional.  Use the given state animation name to be set on the given animation layer.
			/// </summary>
			public string AnimationStateName;

			/// <summary>
			/// Optional.  Use the given trigger name to switch the animation state to another.
			/// </summary>
			public string TriggerKey;

			/// <summary>
			/// Optional.  Whether to reset the animation layer to no weight after completing this sequence.
			/// </summary>
			public bool ResetLayerWeight;

			public DecoratorMetaSceneSequenceAnimationActionModel()
			{
				ActionType 			= ActionTypes.Animation;
				AnimationKey 		= string.Empty;
				TargetObjectKey 	= string.Empty;
				AnimationLayer 		= string.Empty;
				TriggerKey			= string.Empty;
				AnimationStateName 	= string.Empty;
				// Layer weight is reset by default. Set this to false to keep the layer's weight
				// after the sequence.
				ResetLayerWeight	= true;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the animation type and clears every
			/// animation field to its default.
			/// </summary>
			public DecoratorMetaSceneSequenceAnimationActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				AnimationKey 		= string.Empty;
				TargetObjectKey 	= string.Empty;
				ActionType 			= ActionTypes.Animation;
				AnimationLayer 		= string.Empty;
				TriggerKey			= string.Empty;
				AnimationStateName 	= string.Empty;
				ResetLayerWeight	= true;
			}

			public DecoratorMetaSceneSequenceAnimationActionModel(DecoratorMetaSceneSequenceAnimationActionModel root) : base(root)
			{
				AnimationKey 		= root.AnimationKey;
				TargetObjectKey 	= root.TargetObjectKey;
				// Takes the source's type instead of forcing Animation, so a copy keeps whatever
				// type the source had.
				ActionType 			= root.ActionType;
				AnimationLayer 		= root.AnimationLayer;
				TriggerKey			= root.TriggerKey;
				AnimationStateName 	= root.AnimationStateName;
				ResetLayerWeight	= root.ResetLayerWeight;
			}
		}
	}
}

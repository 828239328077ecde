using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for move, scale, or rotate an object in the scene type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceMoveScaleRotateActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// How long to move, scale, or rotate the object.
			/// </summary>
			public float Duration;

			/// <summary>
			/// Whether to rotate, move, or scale.
			/// </summary>
			public bool ShouldRotate;
			/// <summary>
			/// The three flags are independent and all start false. Setting one does not imply
			/// another.
			/// </summary>
			public bool ShouldMove;
			public bool ShouldScale;

			/// <summary>
			/// Whether to update the rotation as the object moves.
			/// </summary>
			public bool LookAtRotate;

			/// <summary>
			/// Key for the start position or anchor for this object.
			/// </summary>
			public string StartObjectKey;

			/// <summary>
			/// Key for the end position or anchor for this object.
			/// </summary>
			public string EndObjectKey;

			/// <summary>
			/// Key for the target object to move, scale, or rotate.
			/// </summary>
			public string TargetObjectKey;


			/// <summary>
			/// Type of ease function for the moving, scaling, or rotating of the object.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public EasingUtil.Type	EaseType;


			/// <summary>
			/// Defaults to zero duration and linear easing, with every flag off and every key
			/// empty.
			/// </summary>
			public DecoratorMetaSceneSequenceMoveScaleRotateActionModel()
			{
				ActionType 			= ActionTypes.MoveScaleRotate;
				Duration 			= 0;
				ShouldRotate 		= false;
				LookAtRotate 		= false;
				ShouldMove 			= false;
				ShouldScale			= false;
				StartObjectKey		= string.Empty;
				EndObjectKey 		= string.Empty;
				TargetObjectKey		= string.Empty;
				EaseType 			= EasingUtil.Type.Linear;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces this action type and resets every
			/// transform field to the defaults above.
			/// </summary>
			public DecoratorMetaSceneSequenceMoveScaleRotateActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.MoveScaleRotate;
				Duration 			= 0;
				ShouldRotate 		= false; 
				LookAtRotate 		= false;
				ShouldMove 			= false;
				ShouldScale			= false;
				StartObjectKey		= string.Empty;
				EndObjectKey 		= string.Empty;
				TargetObjectKey		= string.Empty;
				EaseType 			= EasingUtil.Type.Linear;
			}

			public DecoratorMetaSceneSequenceMoveScaleRotateActionModel(DecoratorMetaSceneSequenceMoveScaleRotateActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing MoveScaleRotate, so a copy keeps
				// whatever type the source had.
				ActionType 			= root.ActionType;
				Duration 			= root.Duration;
				ShouldRotate		= root.ShouldRotate;
				LookAtRotate 		= root.LookAtRotate;
				ShouldMove			= root.ShouldMove;
				ShouldScale			= root.ShouldScale;
				StartObjectKey 		= root.StartObjectKey;
				EndObjectKey 		= root.EndObjectKey;
				TargetObjectKey 	= root.TargetObjectKey;
				EaseType 			= root.EaseType;
			}
		}
	}
}

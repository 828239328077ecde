/*
 * Holds a timeline action: the base sequence fields plus the key of the object that holds the
 * timeline. It can be built fresh, converted from any base action or copied from another timeline
 * action.
 */
namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for timeline type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceTimelineActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Key for the object that contains the timeline.
			/// </summary>
			public string TargetObjectKey = string.Empty;

			public DecoratorMetaSceneSequenceTimelineActionModel()
			{
				ActionType 			= ActionTypes.Timeline;
				TargetObjectKey 	= string.Empty;
			}

			/// <summary>
			/// Keeps the shared base fields but resets the type to Timeline and clears the target
			/// key, because a base action carries no target.
			/// </summary>
			public DecoratorMetaSceneSequenceTimelineActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.Timeline;
				TargetObjectKey		= string.Empty;
			}

			public DecoratorMetaSceneSequenceTimelineActionModel(DecoratorMetaSceneSequenceTimelineActionModel root) : base(root)
			{
				ActionType 			= root.ActionType;
				TargetObjectKey 	= root.TargetObjectKey;
			}
		}
	}
}

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for the base scene sequence actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Whether the next action in the sequence should wait until this one is finished.
			/// </summary>
			public bool isBlocking =  true;

			/// <summary>
			/// The key to refer to this action.
			/// </summary>
			public string Key = string.Empty;

			/// <summary>
			/// Key of asset needed for this action.
			/// </summary>
			public string AssetKey = string.Empty;

			/// <summary>
			/// The delay before running this action.
			/// </summary>
			public float Delay;

			/// <summary>
			/// Valid actions for this sequence model.
			/// </summary>
			public enum ActionTypes 
			{
				/// <summary>
				/// Stored by name, so renaming a member breaks saved data. None is the default for
				/// an action with no type set.
				/// </summary>
				Animation = 0,
				Sequence,
				MoveScaleRotate,
				NavMesh,
				DialogBubble,
				Timeline,
				SFX,
				VFX,
				PlayerName,
				UIDialog,
				Conversation,
				None
			}

			/// <summary>
			/// What type of action to run.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public ActionTypes	 	ActionType	= ActionTypes.None;

			public DecoratorMetaSceneSequenceBaseActionModel()
			{
				// Actions block by default, so steps run one after another unless a step turns
				// this off.
				isBlocking	= true;
				Key 		= string.Empty;
				AssetKey	= string.Empty;
				Delay 		= 0.0f;
				ActionType	= ActionTypes.None;
			}

			/// <summary>
			/// Every subclass's converting and copy constructors run this first, then set
			/// ActionType and their own fields.
			/// </summary>
			public DecoratorMetaSceneSequenceBaseActionModel(DecoratorMetaSceneSequenceBaseActionModel root)
			{
				ActionType	= root.ActionType;
				isBlocking	= root.isBlocking;
				AssetKey	= root.AssetKey;
				Delay 		= root.Delay;
				Key 		= root.Key;
			}
		}
	}
}

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for navmesh type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceNavMeshActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Key for the character to move.
			/// </summary>
			public string TargetObjectKey;

			/// <summary>
			/// Target destination to move the character to.
			/// </summary>
			public string DestinationObjectKey;

			/// <summary>
			/// Whether to run or walk to the destination.
			/// </summary>
			public bool ShouldRun;

			/// <summary>
			/// Optional.  The speed to move to the destination if not the same as the character's current state.
			/// </summary>
			public float Speed;

			/// <summary>
			/// Defaults to walking, with a speed of zero and no target or destination key.
			/// </summary>
			public DecoratorMetaSceneSequenceNavMeshActionModel()
			{
				ActionType 			= ActionTypes.NavMesh;
				TargetObjectKey 	= string.Empty;
				DestinationObjectKey= string.Empty;
				ShouldRun 			= false;
				Speed				= 0;
			}

			/// <summary>
			/// Keeps the base model's shared fields, forces the navmesh type and resets the
			/// movement fields.
			/// </summary>
			public DecoratorMetaSceneSequenceNavMeshActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.NavMesh;
				DestinationObjectKey		= string.Empty;
				TargetObjectKey 	= string.Empty;
				ShouldRun 			= false;
				Speed				= 0;
			}

			public DecoratorMetaSceneSequenceNavMeshActionModel(DecoratorMetaSceneSequenceNavMeshActionModel root) : base(root)
			{
				// Takes the source's type instead of forcing NavMesh.
				ActionType 			= root.ActionType;
				DestinationObjectKey	= root.DestinationObjectKey;
				TargetObjectKey 	= root.TargetObjectKey;
				ShouldRun			= root.ShouldRun;
				Speed				= root.Speed;

			}
		}
	}
}

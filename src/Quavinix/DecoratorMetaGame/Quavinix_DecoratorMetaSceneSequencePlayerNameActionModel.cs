/*
 * Tags a scene sequence action as a player name action; with no fields of its own, its
 * constructors only set ActionType over the base fields.
 */
namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for player name type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequencePlayerNameActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			public DecoratorMetaSceneSequencePlayerNameActionModel()
			{
				ActionType 			= ActionTypes.PlayerName;
			}

			/// <summary>
			/// The base copy runs first, so the PlayerName tag set here replaces the source's type.
			/// </summary>
			public DecoratorMetaSceneSequencePlayerNameActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType 			= ActionTypes.PlayerName;
			}

			public DecoratorMetaSceneSequencePlayerNameActionModel(DecoratorMetaSceneSequencePlayerNameActionModel root) : base(root)
			{
				ActionType 			= root.ActionType;
			}
		}
	}
}

using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for sequence type actions.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneSequenceActionModel : DecoratorMetaSceneSequenceBaseActionModel
		{
			/// <summary>
			/// Whether all actions in this sequence should be run in parallel.
			/// </summary>
			public bool isParallel;

			/// <summary>
			/// Keys to run as a part of this sequence.
			/// </summary>
			public List<string> actionKeys = new List<string>();

			public DecoratorMetaSceneSequenceActionModel()
			{
				ActionType = ActionTypes.Sequence;
				isParallel = false;
				Delay	= 0;
				actionKeys.Clear();
			}

			/// <summary>
			/// Keeps the base model's shared fields and delay, but forces the sequence type and
			/// starts with no child keys.
			/// </summary>
			public DecoratorMetaSceneSequenceActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
			{
				ActionType = ActionTypes.Sequence;
				isParallel = false;
				Delay	= root.Delay;
				actionKeys.Clear();
			}

			public DecoratorMetaSceneSequenceActionModel(DecoratorMetaSceneSequenceActionModel root) : base(root)
			{
				isParallel = root.isParallel;
				Delay		= root.Delay;
				// Copies the key list, so editing the copy never changes the source.
				actionKeys 	= new List<string>(root.actionKeys);
			}
		}
	}
}

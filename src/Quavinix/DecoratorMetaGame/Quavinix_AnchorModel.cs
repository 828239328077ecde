namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for an anchor (camera, movement checkpoint or dynamic object) in a scene.
		/// </summary>
		[System.Serializable]
		public class AnchorModel
		{
			/// <summary>
			/// Types of anchors.
			/// </summary>
			public enum CheckpointType
			{
				/// <summary>
				/// If stored as numbers, the declared order gives Camera 0, Checkpoint 1 and
				/// DynamicObjects 2, so reordering changes stored meanings.
				/// </summary>
				Camera,
				Checkpoint,
				DynamicObjects
			}

			/// <summary>
			/// The key for this anchor.
			/// </summary>
			public string Key = string.Empty;

			/// <summary>
			/// The anchor's prefab name for instancing it.
			/// </summary>
			public string PrefabName = string.Empty;
		}
	}
}

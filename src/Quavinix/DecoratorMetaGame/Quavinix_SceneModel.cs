using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a meta zone scene: its objects, anchors, actions, sequences and conversations.
		/// </summary>
		[System.Serializable]
		public class SceneModel
		{
			/// <summary>
			/// The key for this scene (e.g. Zone_1).
			/// </summary>
			public string Key = string.Empty;

			/// <summary>
			/// Display name for this scene.
			/// </summary>
			public string DisplayName = string.Empty;

			/// <summary>
			/// Key of the camera object of this scene.
			/// </summary>
			public string CameraPrefabKey = string.Empty;

			/// <summary>
			/// Key of the camera collision object of this scene.
			/// </summary>
			public string CameraCollisionPrefabKey = string.Empty;

			/// <summary>
			/// Key of the player character object.
			/// </summary>
			public string PlayerPrefabKey = string.Empty;

			/// <summary>
			/// Anchor the player character starts at when its state names none.
			/// </summary>
			public string PlayerSpawnKey = string.Empty;

			/// <summary>
			/// Key of the audio object that holds the background music.
			/// </summary>
			public string BackgroundMusicKey = string.Empty;

			/// <summary>
			/// Audio item name of the background music, set once the audio objects are built.
			/// </summary>
			public string BackgroundMusicName = string.Empty;

			/// <summary>
			/// Objects instanced in this scene.
			/// </summary>
			public List<ZoneObjectModel> SceneObjects = new List<ZoneObjectModel>();

			/// <summary>
			/// Camera anchors.
			/// </summary>
			public List<AnchorModel> CameraAnchors = new List<AnchorModel>();

			/// <summary>
			/// Movement checkpoint anchors.
			/// </summary>
			public List<AnchorModel> MovementAnchors = new List<AnchorModel>();

			/// <summary>
			/// Anchors dynamic objects are parented to.
			/// </summary>
			public List<AnchorModel> DynamicAnchors = new List<AnchorModel>();

			/// <summary>
			/// Actions that sequences of this scene run.
			/// </summary>
			public List<DecoratorMetaSceneSequenceBaseActionModel> Actions = new List<DecoratorMetaSceneSequenceBaseActionModel>();

			/// <summary>
			/// Sequences of this scene.
			/// </summary>
			public List<DecoratorMetaSceneSequenceActionModel> Sequences = new List<DecoratorMetaSceneSequenceActionModel>();

			/// <summary>
			/// Keys of the sequence assets to load into Sequences.
			/// </summary>
			public List<string> SequenceKeys = new List<string>();

			/// <summary>
			/// Keys of the conversation assets to load into Conversations.
			/// </summary>
			public List<string> ConversationKeys = new List<string>();

			/// <summary>
			/// Conversations of this scene.
			/// </summary>
			public List<ConversationModel> Conversations = new List<ConversationModel>();

			/// <summary>
			/// Characters that speak in the conversations of this scene.
			/// </summary>
			public List<DialogueCharacterModel> DialogueCharacters = new List<DialogueCharacterModel>();
		}
	}
}

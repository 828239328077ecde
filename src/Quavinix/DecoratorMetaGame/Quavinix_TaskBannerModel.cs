using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a task banner shown during a conversation.
		/// </summary>
		[System.Serializable]
		public class TaskBannerModel
		{
			/// <summary>
			/// Types of task banners.
			/// </summary>
			public enum BannerType
			{
				TaskComplete,
				NewMissionUnlocked
			}

			/// <summary>
			/// The task shown (without ManualOverride, the player's pending task is shown instead when there is one).
			/// </summary>
			public DecoratorMetaTaskKeyModel TaskID = new DecoratorMetaTaskKeyModel();

			/// <summary>
			/// Show TaskID instead of the player's pending task.
			/// </summary>
			public bool ManualOverride;

			/// <summary>
			/// Written to JSON as the member name. A banner with no Type in its data is a
			/// TaskComplete banner.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public BannerType Type = BannerType.TaskComplete;
		}
	}
}

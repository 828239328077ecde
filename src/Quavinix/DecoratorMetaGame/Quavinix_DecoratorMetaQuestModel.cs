using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Types of quest chapters
		/// </summary>
		[System.Serializable]
		public class QuestModel
		{
			/// <summary>
			/// Type of quests.
			/// </summary>
			public enum QuestType
			{
				Quest = 0,
				ChapterEnd
			};

			/// <summary>
			/// Stored by name through Newtonsoft, so renaming a member breaks saved data but
			/// reordering does not.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public QuestType Type;

			/// <summary>
			/// The key for this quest.
			/// </summary>
			public string GUID = string.Empty;

			/// <summary>
			/// Display name for quest.
			/// </summary>
			public string DisplayName = string.Empty;

			/// <summary>
			/// Description of this quest.
			/// </summary>
			public string Description = string.Empty;

			/// <summary>
			/// What prefab to make visible from the quest host as a place holder for the next quest.
			/// </summary>
			public string UIPrefabAssetLeft = string.Empty;

			/// <summary>
			/// What prefab to make visible from the chapter host for completion.
			/// </summary>
			public string UIPrefabAssetRight = string.Empty;

			/// <summary>
			/// List of meta task keys to be completed on this quest.
			/// </summary>
			public List<string> TaskKeys = new List<string>();

			/// <summary>
			/// List of rewards to give upon amking this quest complete.
			/// </summary>
			public Dictionary<string, int> Rewards = new Dictionary<string, int>();

			/// <summary>
			/// Gets the quest chapter progress based on the task keys.
			/// </summary>
			/// <returns>The quest progress.</returns>
			/// <param name="offset">Offset.</param>
			public float GetQuestProgress(int offset = 0)
			{
				// A quest with no tasks reports zero progress instead of dividing by zero.
				if(TaskKeys.Count == 0)
				{
					return 0.0f;
				}

				// Offset adds tasks not yet counted as done. For example, 2 done plus offset 1 out
				// of 4 tasks gives 0.75. The result is not clamped, so it can go past 1.
				return ((float)GetCompletedQuestCount() + (float)offset) / (float)TaskKeys.Count;
			}

			/// <summary>
			/// Determines if the quest chapter is complete.
			/// </summary>
			/// <returns><c>true</c> if this instance is quest complete; otherwise, <c>false</c>.</returns>
			public bool GetQuestComplete()
			{
				// An empty task list is never complete, which matches its zero progress.
				return TaskKeys.Count > 0 && TaskKeys.Count == GetCompletedQuestCount();
			}
				
			private int GetCompletedQuestCount()
			{
				int retVal = 0;
				foreach(string taskKey in TaskKeys)
				{
					// A key with no matching task counts as completed, so an unknown key never
					// holds a quest back.
					DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
					if(task == null || task.AllSubTasksComplete())
					{
						retVal++;
					}
				}

				return retVal;
			}
		}
	}
}

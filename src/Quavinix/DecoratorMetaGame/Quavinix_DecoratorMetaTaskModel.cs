using System;
using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a task.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaTaskModel
		{
			/// <summary>
			/// The ID info for this task.
			/// </summary>
			public DecoratorMetaTaskKeyModel TaskID = new DecoratorMetaTaskKeyModel();

			/// <summary>
			/// Display name for this task.
			/// </summary>
			public string TaskName = string.Empty;

			/// <summary>
			/// Debug override color for gizmo display for this task.
			/// </summary>
			public string TaskColorOverride = string.Empty;

			/// <summary>
			/// Where the asset for this task resides.
			/// </summary>
			public string TaskImageDirectory = string.Empty;

			/// <summary>
			/// The asset key for this task.
			/// </summary>
			public string TaskImageAssetName = string.Empty;

			/// <summary>
			/// List of task dependencies that need to be unlocked before this task can be worked on.
			/// </summary>
			public List<DecoratorMetaTaskKeyModel> DependencyTasks = new List<DecoratorMetaTaskKeyModel>();

			/// <summary>
			/// List of tasks to unlock upon completeting the last subtask of this task.
			/// </summary>
			public List<DecoratorMetaTaskKeyModel> UnlockTasks = new List<DecoratorMetaTaskKeyModel>();

			/// <summary>
			/// List of sustasks for this task. 
			/// </summary>
			public List<DecoratorMetaSubTaskModel> SubTasks = new List<DecoratorMetaSubTaskModel>();

			/// <summary>
			/// Optional load zone key to this task.
			/// </summary>
			public string ZoneLoadId = string.Empty;

			/// <summary>
			/// Optional sequence to play before this task is made active.
			/// </summary>
			public string TaskStartSequenceKey = string.Empty;

			public bool HasDependencies()
			{
				return DependencyTasks.Count > 0;
			}

			/// <summary>
			/// Finds the given task among the dependencies of this task.
			/// </summary>
			/// <returns>The matching dependency key, or null if the task is not a dependency.</returns>
			/// <param name="task">Task.</param>
			public DecoratorMetaTaskKeyModel FindDependency(DecoratorMetaTaskKeyModel task)
			{
				foreach(DecoratorMetaTaskKeyModel curKey in DependencyTasks)
				{
					if(task == curKey)
					{
						return curKey;
					}
				}

				return null;
			}

			/// <summary>
			/// Finds the sub task at a given index.
			/// </summary>
			/// <returns>The sub task.</returns>
			/// <param name="subTask">Sub task.</param>
			public DecoratorMetaSubTaskModel FindSubTask(int subTask)
			{
				foreach(DecoratorMetaSubTaskModel curSub in SubTasks)
				{
					// Matches the subtask's SubTask id, not its position in the list.
					if(subTask == curSub.SubTask.SubTask)
					{
						return curSub;
					}
				}

				return null;
			}

			/// <summary>
			/// Finds the sub task at a given key.
			/// </summary>
			/// <returns>The sub task.</returns>
			/// <param name="subTask">Sub task.</param>
			public DecoratorMetaSubTaskModel FindSubTask(string subTask)
			{
				foreach(DecoratorMetaSubTaskModel curSub in SubTasks)
				{
					if(subTask == curSub.SubTask.Key)
					{
						return curSub;
					}
				}

				return null;
			}

			/// <summary>
			/// Gets the active sub task.
			/// </summary>
			/// <returns>The active sub task.</returns>
			public DecoratorMetaSubTaskModel GetActiveSubTask()
			{
				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				int subTaskValue = 0;
				// The completed count doubles as the index of the active subtask: 2 done of 4
				// gives SubTasks[2]. No entry, or all subtasks done, falls back to the first
				// subtask, which throws if SubTasks is empty.
				if(playerModel.CompletedTasks.TryGetValue(Key, out subTaskValue) && subTaskValue < SubTasks.Count)
				{
					return SubTasks[subTaskValue];
				}

				// Default to the first index for a task that doesn't have any progress
				return SubTasks[0];
			}


			/// <summary>
			/// Gets the last completed sub task.
			/// </summary>
			/// <returns>The last completed sub task.</returns>
			public DecoratorMetaSubTaskModel GetLastCompletedSubTask()
			{
				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				int subTaskValue = 0;
				// A count of 3 gives SubTasks[2]. This requires the stored count to be no greater
				// than SubTasks.Count.
				if(playerModel.CompletedTasks.TryGetValue(Key, out subTaskValue) && subTaskValue > 0)
				{
					return SubTasks[subTaskValue-1];
				}

				return null;
			}

			/// <summary>
			/// Determines if a given sub task ID is the final sub task.
			/// </summary>
			/// <returns><c>true</c>, if final sub task was ised, <c>false</c> otherwise.</returns>
			/// <param name="subTaskID">Sub task I.</param>
			public bool IsFinalSubTask(int subTaskID)
			{
				// An unknown id gives -1, which equals Count - 1 only when SubTasks is empty.
				return SubTasks.FindIndex(model => { return model.SubTask.SubTask == subTaskID; }) == (SubTasks.Count - 1);
			}

			/// <summary>
			/// Determines if all sub tasks are complete.
			/// </summary>
			/// <returns><c>true</c> if all sub tasks complete; otherwise, <c>false</c>.</returns>
			public bool AllSubTasksComplete()
			{
				int subTaskIndex = 0;
				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				// TryGetValue leaves 0 when there is no entry, so a task without progress is
				// complete only if it has no subtasks.
				playerModel.CompletedTasks.TryGetValue(Key, out subTaskIndex);
				return subTaskIndex >= SubTasks.Count;
			}

			/// <summary>
			/// Determines if all dependencies are complete.
			/// </summary>
			/// <returns><c>true</c> if all dependencies complete; otherwise, <c>false</c>.</returns>
			public bool AllDependenciesComplete()
			{
				foreach(DecoratorMetaTaskKeyModel dependency in DependencyTasks)
				{
					DecoratorMetaTaskModel foundTask = GlobalGameDataManager.MetaTasksModel.FindTask(dependency.Key);
					// A dependency missing from MetaTasksModel is skipped and so counts as
					// complete.
					if(foundTask != null && !foundTask.AllSubTasksComplete())
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Zone and Task joined by a dot. This is the key used in CurrentTasks, CompletedTasks
			/// and FindTask.
			/// </summary>
			public string Key { get { return TaskID.Zone + "." + TaskID.Task; } }
		}
	}
}

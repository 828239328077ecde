/*
 * Upgrades a loaded player save to the current format by running migration steps keyed by version,
 * in the order they were registered. MigratePlayerData loads the migration tables from JSON:
 * subtask counts, a task-to-board mapping and the linear task order. It then runs every step whose
 * version equals the save's version at that moment, so a step that raises the version lets the
 * next registered step run in the same pass. The 0.4 step rebuilds task completion against the
 * linear order, and the 0.5 step turns task scores into board completions and crystal refunds.
 * Task scores arrive through MigrateScore and wait in TaskToBoard until the 0.5 step uses them.
 */
using System.Collections.Generic;
using System;

using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;

using UnityEngine;

namespace Quavinix
{
	public class HugoSaveDataMigrationManager : BaseManager<HugoSaveDataMigrationManager>
	{
		public MigrationDataModel				MigrationData = new MigrationDataModel();
		public TaskToBoardConversion			TaskToBoard = new TaskToBoardConversion();
		
		/// <summary>
		/// Run in list order; CustomInitialize must fill this before MigratePlayerData, or only the
		/// version stamp happens.
		/// </summary>
		private List<MigrateFunc>				MigrationFunctions = new List<MigrateFunc>();

		public class MigrateFunc
		{
			public string		Version;
			public Action<HugoPlayerModel> Migrate;

			public MigrateFunc(string version, Action<HugoPlayerModel> func)
			{
				Version = version;
				Migrate = func;
			}
		}

		public HugoSaveDataMigrationManager()
		{
		}

		public static void Initialize()
		{
			Instance.CustomInitialize();
		}

		//-----------------------------------------------------------------------------
		public void CustomInitialize()
		{
			// Order matters: the 0.4 step sets the version to 0.5, which the next entry then
			// matches within the same loop.
			MigrationFunctions.Add(new MigrateFunc("0.4", MigrateFromV04));
			MigrationFunctions.Add(new MigrateFunc("0.5", MigrateFromV05));
		}

		protected override void CustomDispose()
		{

		}

		//-----------------------------------------------------------------------------
		public void MigratePlayerData(ref HugoPlayerModel player)
		{
			MigrationData = AssetManager.LoadJson<MigrationDataModel>("commondata", "SaveMigrationData");
			foreach (MigrateFunc f in MigrationFunctions)
			{
				if (f.Version.Equals(player.ClientSaveDataVersion))
				{
					f.Migrate(player);
				}
			}
			// Replaces whatever version a step wrote, and also stamps saves whose version matched
			// no step.
			player.ClientSaveDataVersion = Application.version;
		}

		//-----------------------------------------------------------------------------
		private void MigrateFromV04(HugoPlayerModel player)
		{
			// since players are using the linear sequence, but the saves have an old linear sequence, we must reset this to meet the new sequence.
			if (!player.MigratedToLinear)
			{
				// The comparer sorts ascending by zone, then task number, so index 0 holds the
				// earliest current task, the one kept at the end.
				player.CurrentTasks.Sort(SortTaskValueDescending);
				int legacyDepth = 0;
				// Values are completed-subtask counts, so depth minus one names the last finished
				// subtask. legacyDepth becomes the furthest 1-based position in LinearizedTasks;
				// for example, a count of 3 whose 'key.2' sits at index 7 gives 8. Keys missing
				// from LinearizedTasks give 0 and never raise it.
				foreach(KeyValuePair< string, int> t in player.CompletedTasks)
				{
					string key = t.Key;
					int taskDepth = t.Value;
					for (int i = 0; i < GlobalGameDataManager.MetaTasksModel.ZoneTasks.Count; i++)
					{
						DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.ZoneTasks[i];
						if (task != null && task.TaskID.Key.Equals(key))
						{
							string taskKey = string.Format("{0}.{1}", task.Key, taskDepth - 1);
							int completionValue = MigrationData.LinearizedTasks.IndexOf(taskKey) + 1;
							if(completionValue > legacyDepth)
							{
								legacyDepth = completionValue;
							}
							break;
						}
					}
				}

				for (int i = 0; i < GlobalGameDataManager.MetaTasksModel.ZoneTasks.Count; i++)
				{
					DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.ZoneTasks[i];
					if (task != null && MigrationData.TaskSubtaskCount.ContainsKey(task.Key))
					{
						for (int j = 0; j < MigrationData.TaskSubtaskCount[task.Key]; j++)
						{
							string key = string.Format("{0}.{1}", task.Key, j);
							int completionValue = MigrationData.LinearizedTasks.IndexOf(key) + 1;
							if (completionValue > 0 && completionValue <= legacyDepth)
							{
								// Skips subtasks already recorded beyond j. MigrateScore keeps any
								// earlier real score, because only the first record per key is
								// stored.
								if(!player.CompletedTasks.ContainsKey(task.Key) || player.CompletedTasks[task.Key] <= j)
								{
									player.AddToCompletedTasks(task.Key, j);
									MigrateScore(key, 3, 100);
								}
							}
						}
					}
				}

				int depth = 0;

				if (player.CurrentTasks.Count > 0)
				{
					string keyToSave = player.CurrentTasks[0];
					foreach (string key in player.CurrentTasks)
					{
						string prevKey = string.Empty;
						// prevKey ends at the first subtask the saved count does not reach, or
						// else at the last subtask. The indexer throws if a current task has no
						// subtask count.
						for (int i = 0; i < MigrationData.TaskSubtaskCount[key]; i++)
						{
							prevKey = string.Format("{0}.{1}", key, i);
							if (!player.CompletedTasks.ContainsKey(key)
								|| player.CompletedTasks[key] < i)
							{
								break;
							}
						}
						// depth stays a 0-based index, and the next loop fills only positions
						// below it; depth 5 fills positions 1 to 4.
						int value = MigrationData.LinearizedTasks.IndexOf(prevKey);
						if (value > depth)
						{
							depth = value;
						}
					}

					foreach (string key in player.CurrentTasks)
					{
						for (int i = 0; i < MigrationData.TaskSubtaskCount[key]; i++)
						{
							string subtaskKey = string.Format("{0}.{1}", key, i);
							int completionValue = MigrationData.LinearizedTasks.IndexOf(subtaskKey) + 1;
							if (completionValue > 0 && completionValue < depth)
							{
								player.AddToCompletedTasks(key, i);
								MigrateScore(subtaskKey, 3, 100);
							}
						}
					}

					player.CurrentTasks.Clear();
					player.CurrentTasks.Add(keyToSave);
				}

				player.MigratedToLinear = true;
				// Lets the 0.5 step run next in the same pass. A save that is already linear keeps
				// its version and skips that step.
				player.ClientSaveDataVersion = "0.5";
			}
		}

		//-----------------------------------------------------------------------------
		private int SortTaskValueDescending(string v1, string v2)
		{
			// Keys need dot-separated integer zone and task parts, or the split index or
			// Convert.ToInt32 throws. Returns -1 when v1 comes earlier.
			string[] v1s = v1.Split('.');
			string[] v2s = v2.Split('.');
			int zone1 = Convert.ToInt32(v1s[0]);
			int task1 = Convert.ToInt32(v1s[1]);
			int zone2 = Convert.ToInt32(v2s[0]);
			int task2 = Convert.ToInt32(v2s[1]);

			if (zone1 < zone2)
			{
				return -1;
			}
			if (zone1 == zone2)
			{
				if (task1 < task2)
				{
					return -1;
				}
				else if (task1 == task2)
				{
					return 0;
				}
			}
			return 1;
		}

		private void MigrateFromV05(HugoPlayerModel player)
		{
			string lastBoard = string.Empty;

			player.CompleteBoard(GlobalGameDataManager.M3GlobalData.PlayableBoards[0], 3, 100);
			// Scores with no board mapping are dropped. lastBoard is the last mapped entry in
			// enumeration order, or empty if nothing mapped.
			foreach (KeyValuePair<string, BoardCompleteModel> kvp in TaskToBoard.CompletedTasks)
			{
				string mapped = string.Empty;
				if (MigrationData.TaskToBoardMapping.TryGetValue(kvp.Key, out mapped))
				{
					player.CompleteBoard(mapped, kvp.Value.Stars, kvp.Value.Score);
					lastBoard = mapped;
				}
			}
			TaskToBoard.CompletedTasks.Clear();

			player.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.FindNextPlayableBoardGuid(lastBoard);

			// Iterates over a copy of the keys because the loop writes back into CompletedTasks.
			List<string> keys = new List<string>(player.CompletedTasks.Keys);
			int crystalsToReward = 0;
			foreach (string key in keys)
			{
				int depth = 0;
				int overflowCrystalPool = player.CompletedTasks[key];
				DecoratorMetaTaskModel task = GlobalGameDataManager.MetaTasksModel.FindTask(key);
				// The stored value is now read as a crystal pool spent on subtasks in order. A
				// pool of 25 with costs 10, 10, 10 gives depth 2 and adds the leftover 5 to the
				// refund.
				foreach (DecoratorMetaSubTaskModel subtask in task.SubTasks)
				{
					if (subtask.Cost <= overflowCrystalPool)
					{
						overflowCrystalPool = overflowCrystalPool - subtask.Cost;
						depth++;
					}
					else
					{
						crystalsToReward = crystalsToReward + overflowCrystalPool;
						break;
					}
				}
				player.CompletedTasks[key] = depth;
			}
			player.IncreaseAmount(InventoryDataModel.InventoryItemType.Crystals, (ulong)crystalsToReward);

			// Takes the first quest, in list order, that contains any current task key.
			foreach (QuestModel quest in GlobalGameDataManager.MetaQuestsModel.Quests)
			{
				foreach (string taskKey in player.CurrentTasks)
				{
					if (quest.TaskKeys.Contains(taskKey))
					{
						player.CurrentActiveQuestGUID = quest.GUID;
						break;
					}
				}
				if (player.CurrentActiveQuestGUID != string.Empty)
				{
					break;
				}
			}

			player.ClientSaveDataVersion = "0.6";
		}

		/// <summary>
		/// Called by TaskCompleteModelConverter during deserialization and by the 0.4 step.
		/// </summary>
		public void MigrateScore(string taskKey, int stars, int score)
		{
			TaskToBoard.StoreTaskComplete(taskKey, stars, score);
		}
	}
	
	public class MigrationDataModel
	{
		public Dictionary<string, int>			TaskSubtaskCount;
		/// <summary>
		/// Maps 'task.subtask' score keys to board identifiers.
		/// </summary>
		public Dictionary<string, string>		TaskToBoardMapping;
		/// <summary>
		/// Holds 'task.subtask' keys in play order; a key's index is its linear progress.
		/// </summary>
		public List<string>						LinearizedTasks;
	}

	public class TaskToBoardConversion
	{
		public Dictionary<string, BoardCompleteModel>	CompletedTasks = new Dictionary<string, Quavinix.MatchThreeGame.BoardCompleteModel>();

		public void StoreTaskComplete(string taskKey, int stars, int score)
		{
			// The first record for a key wins, and later calls with that key are ignored.
			if (!CompletedTasks.ContainsKey(taskKey))
			{
				CompletedTasks.Add(taskKey, new BoardCompleteModel(stars, score));
			}
		}
	}
}

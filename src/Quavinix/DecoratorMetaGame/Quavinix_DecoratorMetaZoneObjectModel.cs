using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for an instanced object in the tycoon world.
		/// </summary>
		public class ZoneObjectModel
		{
			/// <summary>
			/// This object key.
			/// </summary>
			public string Key 				= string.Empty;

			/// <summary>
			/// Where the asset for this object will be located.
			/// </summary>
			public string AssetFolder 		= string.Empty;

			/// <summary>
			/// If this object has an associated animator (characters) this points to the animator controller.
			/// </summary>
			public string AnimatorController = string.Empty;

			/// <summary>
			/// The object's prefab name for instancing the object.
			/// </summary>
			public string PrefabName 		= string.Empty;

			/// <summary>
			/// If this object needs to be parented by a certain anchor.
			/// </summary>
			public string AnchorKey 		= string.Empty;

			/// <summary>
			/// Different types of tycoon objects.
			/// </summary>
			public enum ObjectType
			{
				/// <summary>
				/// Stored by name in JSON through the StringEnumConverter on Type, so renaming a
				/// member breaks saved data, while reordering members does not.
				/// </summary>
				Character,
				Camera,
				Light,
				Zone,
				Dynamic,
				Audio,
				Misc
			}

			/// <summary>
			/// What type of tccoon object this is.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public ObjectType 		Type	= ObjectType.Misc;

			/// <summary>
			/// Whether this object should inherit transform values from the parent object.
			/// </summary>
			public bool InheritParentTransform = true;
			/// <summary>
			/// Rotation and scale inheritance are set apart from InheritParentTransform, so each
			/// can be turned off alone.
			/// </summary>
			public bool InheritParentRotation = true;
			public bool InheritParentScale = true;

			/// <summary>
			/// NavMeshAgent settings, read only when Type is Character.
			/// </summary>
			public struct _CharacterData
			{
				/// <summary>
				/// NavMeshAgent speed when this object is a character.
				/// </summary>
				public float AgentSpeed;

				/// <summary>
				/// NavMeshAgent height when this object is a character.
				/// </summary>
				public float AgentHeight;

				/// <summary>
				/// NavMeshAgent radius when this object is a character.
				/// </summary>
				public float AgentRadius;

				/// <summary>
				/// NavMeshAgent agent type index when this object is a character.
				/// </summary>
				public int	 AgentTypeIndex;

				/// <summary>
				/// NavMeshAgent capsule center when this object is a character.
				/// </summary>
				[JsonConverter(typeof(Vector3Converter))]
				public UnityEngine.Vector3 CapsuleCenter;

				public string AudioController;
			}
			public _CharacterData CharacterData;

			/// <summary>
			/// The different animations and states for this zone object.
			/// </summary>
			public List<DecoratorMetaObjectTaskInfoModel> ObjectTaskStates = new List<DecoratorMetaObjectTaskInfoModel>();

			/// <summary>
			/// Sorts the object animation task info from highest to lowest.
			/// </summary>
			public void SortAnimInfoAscending()
			{
				// With sortVal 1, SortTask puts the larger (Zone, Task, SubTask) first. For
				// example, zone 3 entries come before zone 1 entries, so this ascending call gives
				// highest to lowest.
				ObjectTaskStates.Sort(SortTaskAscending);
			}

			/// <summary>
			/// Reverses the order, so the lowest (Zone, Task, SubTask) comes first.
			/// </summary>
			public void SortAnimInfoDescending()
			{
				ObjectTaskStates.Sort(SortTaskDescending);
			}

			private int SortTaskAscending(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2)
			{
				return SortTask(v1, v2);
			}

			private int SortTaskDescending(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2)
			{
				return SortTask(v1, v2, -1);
			}

			/// <summary>
			/// Compares Zone, then Task, then SubTask. It returns sortVal when v1 is lower at the
			/// first key that differs, -sortVal when v1 is higher, and 0 only when all three keys
			/// match. A null entry throws.
			/// </summary>
			private int SortTask(DecoratorMetaObjectTaskInfoModel v1, DecoratorMetaObjectTaskInfoModel v2, int sortVal = 1)
			{
				if(v1.TaskValue.Zone < v2.TaskValue.Zone)
				{
					return sortVal;
				}
				else if(v1.TaskValue.Zone == v2.TaskValue.Zone)
				{
					if(v1.TaskValue.Task < v2.TaskValue.Task)
					{
						return sortVal;
					}
					else if(v1.TaskValue.Task == v2.TaskValue.Task)
					{
						if(v1.SubTaskValue.SubTask < v2.SubTaskValue.SubTask)
						{
							return sortVal;
						}
						else if(v1.SubTaskValue.SubTask == v2.SubTaskValue.SubTask)
						{
							return 0;
						}
					}
				}

				// v1 is higher at the first key that differs.
				return -sortVal;
			}

			/// <summary>
			/// Gets the current state transition animations for this zone object.
			/// </summary>
			/// <returns>The current state transition animations.</returns>
			public Dictionary<string, string> GetCurrentStateTransitionAnimations()
			{
				// Sorts ObjectTaskStates in place, highest first, so the first completed entry
				// found is the furthest progress.
				SortAnimInfoAscending();

				Dictionary<string, string> retVal = new Dictionary<string, string>();

				bool pendingTaskSequence = false;
				// PlayerDataManager.Instance must be a HugoPlayerDataManager. Otherwise the
				// as-cast gives null and this line throws.
				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				foreach(DecoratorMetaObjectTaskInfoModel curAnimInfo in ObjectTaskStates)
				{
					// A pending final entry was found on the previous pass, so the next lower
					// entry supplies the state to transition from.
					if(pendingTaskSequence)
					{
						retVal["Idle"] = curAnimInfo.IdleStateName;
						break;
					}

					int completeSubTask = 0;
					if(playerModel.CompletedTasks.TryGetValue(curAnimInfo.TaskValue.Key, out completeSubTask))
					{
						// Check if this value is a pending complete sequence
						bool isPending = playerModel.PendingCompletedTaskSequences.Contains(curAnimInfo.TaskValue.Key);
						// The CompletedTasks value counts completed sub-tasks. For example, a
						// value of 3 means sub-tasks 0 to 2 are done and sub-task 2 is the final
						// one.
						bool isFinal = curAnimInfo.SubTaskValue.SubTask == (completeSubTask - 1);

						// The transition target is stored as Idle_2 and the loop goes on to find
						// Idle. If nothing follows, only Idle_2 is returned. If nothing is
						// completed, the dictionary is empty.
						if(isPending && isFinal)
						{
							retVal["Idle_2"] = curAnimInfo.IdleStateName;
							pendingTaskSequence = true;
						}
						else if(completeSubTask > curAnimInfo.SubTaskValue.SubTask)
						{
							retVal["Idle"] = curAnimInfo.IdleStateName;
							break;
						}
					}
				}

				return retVal;
			}

			/// <summary>
			/// Gets the current state idle animation for this zone object.
			/// </summary>
			/// <returns>The current state idle animation.</returns>
			public string GetCurrentStateIdleAnimation()
			{
				// A current task that is not waiting on an unlock sequence wins. Otherwise the
				// highest completed entry wins.
				SortAnimInfoAscending();

				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				foreach(DecoratorMetaObjectTaskInfoModel curAnimInfo in ObjectTaskStates)
				{
					if(playerModel.CurrentTasks.Exists(taskKey => { return taskKey.Equals(curAnimInfo.TaskValue.Key); })
						&& !playerModel.PendingUnlockTaskSequences.Exists(taskKey => { return taskKey.Equals(curAnimInfo.TaskValue.Key); }))
					{
						return curAnimInfo.IdleStateName;
					}

					int completeSubTask = 0;
					if(playerModel.CompletedTasks.TryGetValue(curAnimInfo.TaskValue.Key, out completeSubTask) && curAnimInfo.SubTaskValue.SubTask < completeSubTask)
					{
						// Check if this value is a pending complete sequence
						bool isPending = playerModel.PendingCompletedTaskSequences.Contains(curAnimInfo.TaskValue.Key);
						bool isFinal = curAnimInfo.SubTaskValue.SubTask == (completeSubTask - 1);

						// The final sub-task of a pending complete sequence is skipped, so the
						// idle stays on the earlier state until the sequence plays.
						if(!isPending || !isFinal)
						{
							return curAnimInfo.IdleStateName;
						}
					}
				}

				return string.Empty;
			}

			/// <summary>
			/// Gets the current state anchor name for this zone object.
			/// </summary>
			/// <returns>The current state anchor name.</returns>
			public string GetCurrentStateAnchorName()
			{
				SortAnimInfoAscending();

				HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
				foreach(DecoratorMetaObjectTaskInfoModel curAnimInfo in ObjectTaskStates)
				{
					// Unlike the idle lookup, pending unlock and pending complete sequences are
					// not checked here.
					if(playerModel.CurrentTasks.Exists(taskKey => { return taskKey.Equals(curAnimInfo.TaskValue.Key); }))
					{
						return curAnimInfo.AnchorName;
					}

					int completeSubTask = 0;
					if(playerModel.CompletedTasks.TryGetValue(curAnimInfo.TaskValue.Key, out completeSubTask) && curAnimInfo.SubTaskValue.SubTask < completeSubTask)
					{
						return curAnimInfo.AnchorName;
					}
				}

				// Empty when no entry is current or completed.
				return string.Empty;
			}
		}
	}
}

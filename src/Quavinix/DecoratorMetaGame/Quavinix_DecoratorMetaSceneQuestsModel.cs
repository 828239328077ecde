using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for all the quests of the meta game, in the order they are played.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneQuestsModel
		{
			/// <summary>
			/// The quests, in order.
			/// </summary>
			public List<QuestModel> Quests = new List<QuestModel>();

			/// <summary>
			/// Finds the quest with the given GUID.
			/// </summary>
			/// <returns>The quest, or null if there is none with that GUID.</returns>
			/// <param name="guid">GUID.</param>
			public QuestModel FindQuest(string guid)
			{
				foreach(QuestModel curQuest in Quests)
				{
					// Case-sensitive ordinal string comparison. The first quest with that GUID
					// wins.
					if(curQuest.GUID == guid)
					{
						return curQuest;
					}
				}

				return null;
			}

			/// <summary>
			/// Gets the GUID of the quest that follows the given one.
			/// </summary>
			/// <returns>The next quest's GUID, or an empty string if the given quest is the last or unknown.</returns>
			/// <param name="guid">GUID of the current quest.</param>
			public string GetNextQuestGUID(string guid)
			{
				int index = Quests.FindIndex(quest => { return quest.GUID == guid; });
				// With 3 quests, the quest at index 2 gives 3, which is not less than 3, so the
				// result is empty. An unknown GUID gives -1 and is also empty.
				if(index >= 0 && index + 1 < Quests.Count)
				{
					return Quests[index + 1].GUID;
				}

				return string.Empty;
			}
		}
	}
}

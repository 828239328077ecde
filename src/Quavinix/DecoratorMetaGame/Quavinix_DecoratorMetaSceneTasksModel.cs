using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for all the tasks of the meta game.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSceneTasksModel
		{
			/// <summary>
			/// The tasks of all zones.
			/// </summary>
			public List<DecoratorMetaTaskModel> ZoneTasks = new List<DecoratorMetaTaskModel>();

			/// <summary>
			/// Finds the task with the given key ("Zone.Task").
			/// </summary>
			/// <returns>The task, or null if there is none with that key.</returns>
			/// <param name="taskKey">Task key.</param>
			public DecoratorMetaTaskModel FindTask(string taskKey)
			{
				foreach(DecoratorMetaTaskModel curTask in ZoneTasks)
				{
					// Compares against the "Zone.Task" key built by DecoratorMetaTaskModel.Key.
					// The first match wins.
					if(curTask.Key == taskKey)
					{
						return curTask;
					}
				}

				return null;
			}
		}
	}
}

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Extra information for a task object in the game.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaTaskObjectInfoModel
		{
			
		}
	}
}

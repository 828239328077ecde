namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Configuration of the meta game.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaConfig
		{
		}
	}
}

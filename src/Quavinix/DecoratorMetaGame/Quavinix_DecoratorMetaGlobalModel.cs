using System.Collections.Generic;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for the global data of the meta game.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaGlobalModel
		{
			/// <summary>
			/// Dialogs used by the meta game.
			/// </summary>
			public List<UIDialogModel> DialogModels = new List<UIDialogModel>();
		}
	}
}

using System.Collections.Generic;

namespace Quavinix
{
	/// <summary>
	/// An analytics event the EventSender can deliver to the game server's event stream: its table (event name) and data.
	/// </summary>
	public interface IGenericEventStreamDeliverable
	{
		string GetEventTableName();

		Dictionary<string, object> GetEventData();
	}
}

using System.Collections.Generic;

namespace Quavinix
{
    /// <summary>
    /// An event the AppsFlyerManager can hand to AppsFlyer: its name and its data.
    /// </summary>
    public interface IAppsFlyerStreamDeliverable
    {
        /// <summary>
        /// The name AppsFlyer records the event under; its data goes as string pairs.
        /// </summary>
        string GetEventName();

        Dictionary<string, string> GetEventData();
    }
}

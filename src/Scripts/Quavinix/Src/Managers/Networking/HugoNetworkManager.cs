/*
 * Sets up networking for the game. Initialization registers raw-data handlers for the facebook and
 * match.player_data keys and creates the event sender that both static LogEvent overloads forward
 * to. Dispose releases that sender, and starting an offline session loads player data with a null
 * argument before the base offline start.
 */
using System.Collections.Generic;
using Quavinix;

namespace Quavinix
{
    public class HugoNetworkManager : NetworkManager
    {
        private EventSender _eventSender;

        private UserDataEndpoint.UserDataPayloadHandler UserDataPayloadHandler;
        
        public HugoNetworkManager() : base() {}

        protected override void CustomInitialize()
        {
            DataManager.RegisterRawDataHandler("facebook", FacebookPayloadHandler);

            // Register payload handlers
            UserDataPayloadHandler = new UserDataEndpoint.UserDataPayloadHandler(BaseManager<PlayerDataManager>.Instance);
            // Player-data payloads that arrive under match.player_data go to a handler bound to
            // the player data manager singleton.
            DataManager.RegisterRawDataHandler("match.player_data", UserDataPayloadHandler);

            // Create the event sender
            _eventSender = new EventSender();
            _eventSender.Initialize();

            base.CustomInitialize();
        }

        protected override void CustomDispose()
        {
            // Cleanup the event sender
            if(_eventSender != null)
                _eventSender.Dispose();
        }

        public void OnFacebookLogin()
        {
        }

        private void FacebookPayloadHandler(IResponseData payload)
        {
        }

        // Our Impl of event logging
        public static void LogEvent<T>(T record) where T:LogEventPayload, IGenericEventStreamDeliverable
        {
            // Both LogEvent overloads need the NetworkManager singleton to be a HugoNetworkManager
            // whose CustomInitialize has already run; otherwise the instance or _eventSender is
            // null here.
            HugoNetworkManager instance = BaseManager<NetworkManager>.Instance as HugoNetworkManager;

            instance._eventSender.LogEvent<T>(record);
        }

        public static void LogEvent(string deliveryStream, Dictionary<string, object> eventData)
        {
            HugoNetworkManager instance = BaseManager<NetworkManager>.Instance as HugoNetworkManager;

            instance._eventSender.LogEvent(deliveryStream, eventData);
        }


        protected override void LogOfflineSession()
        {
        }

        public override void StartOfflineSession()
        {
            BaseManager<PlayerDataManager>.Instance.LoadData<HugoPlayerModel>(null);

            base.StartOfflineSession();
        }
    }
}

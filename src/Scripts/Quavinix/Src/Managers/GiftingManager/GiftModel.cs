namespace Quavinix
{
    /// <summary>
    /// A gift or request in the player's inbox, as the server sent it.
    /// Send: a gift a friend sent the player; Request: a friend asking the player for a gift.
    /// Gift and CRM_Gift tell the inbox how to present a received gift (a friend's heart, or anything else).
    /// </summary>
    public class GiftModel
    {
        public enum GiftType
        {
            Send,
            Gift,
            CRM_Gift,
            Request
        }

        public GiftType Type;
        public GiftsEndpointModel.GiftResponseModel Data;

        public GiftModel(GiftType type, GiftsEndpointModel.GiftResponseModel data)
        {
            Type = type;
            Data = data;
        }
    }
}

namespace Quavinix
{
    /// <summary>
    /// A gift or request in the player's inbox, as the server sent it.
    /// Send: a gift a friend sent the player; Request: a friend asking the player for a gift.
    /// Gift is the same kind as Send, by the name the inbox uses for a friend's heart (its chunks match an accepted
    /// gift by type); CRM_Gift is how the inbox presents any other received item.
    /// </summary>
    public class GiftModel
    {
        public enum GiftType
        {
            Send,
            Gift = Send,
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

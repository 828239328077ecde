/*
 * Applies the game's rules to gifts: accepted hearts are capped by the room left below the life
 * limit. An accepted send adds its item to the player's inventory, and an accepted request is
 * answered by sending the same item back.
 */
namespace Quavinix
{
    public class HugoGiftingManager : GiftingManager
    {
        public static string HEART_GIFT = "Hearts";

        public HugoGiftingManager() : base() { }

        /// <summary>
        /// Hearts are capped at five minus the current lives, so two lives allow three more. Any
        /// other item gets int.MaxValue, meaning this override sets no cap for it.
        /// </summary>
        protected override int GetGiftAcceptCount(string itemName)
        {
            int acceptCount = int.MaxValue;

            if(itemName == HEART_GIFT)
            {
                HugoPlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
                HugoPlayerModel player = playerDataManager.GetPlayerModel();

                // max lives for hugo
                int maxLives = 5;
                ulong currentLives = player.TotalAmount(InventoryDataModel.InventoryItemType.Lives);

                acceptCount = maxLives - (int)currentLives;
            }

            return acceptCount;
        }

        protected override void ProcessGiftAccept(GiftModel gift)
        {
            if(gift.Type == GiftModel.GiftType.Send)
            {
                InventoryDataModel.InventoryItemType itemType = InventoryDataModel.KeyFromString(gift.Data.item);

                HugoPlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
                HugoPlayerModel player = playerDataManager.GetPlayerModel();

                player.IncreaseAmount(itemType, (ulong)gift.Data.quantity);
            }
            else if(gift.Type == GiftModel.GiftType.Request)
            {
                // Answers a request by sending the requested item to the requesting player's id.
                SendGift(gift.Data.item, gift.Data.sender.id);
            }
        }
    }
}

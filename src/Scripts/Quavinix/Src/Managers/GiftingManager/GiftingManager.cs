using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavinix
{
    /// <summary>
    /// Keeps the player's inbox (gifts and requests from friends, by item) and friend list as the server reports them,
    /// and sends, accepts and answers gifts through the game server. What accepting a gift gives the player, and how many
    /// gifts of an item may be accepted, is up to the game (ProcessGiftAccept, GetGiftAcceptCount).
    /// </summary>
    public class GiftingManager : BaseManager<GiftingManager>
    {
        public Dictionary<string, List<GiftModel>> Gifts = new Dictionary<string, List<GiftModel>>();
        public Dictionary<string, List<GiftModel>> Requests = new Dictionary<string, List<GiftModel>>();
        public Dictionary<int, FriendModel> Friends = new Dictionary<int, FriendModel>();

        public ObservableValue<int> GiftCount = new ObservableValue<int>(0);
        public ObservableValue<int> RequestCount = new ObservableValue<int>(0);

        public event Action<GiftModel> AcceptGiftCallback;
        public event Action<string, int> SendGiftCallback;

        public GiftingManager() { }

        /// Asks the server for the current gifts, requests and friends (needs a session).
        public void Refresh()
        {
            if (NetworkManager.SessionValid)
            {
                NetworkManager.GET<GiftsEndpointModel.GiftListResponse>(NetworkManager.NetworkEndpoints.Gifts(), NetworkManager.APITokenType.Session_Token, 0);
                NetworkManager.GET<GiftsEndpointModel.GiftListResponse>(NetworkManager.NetworkEndpoints.Requests(), NetworkManager.APITokenType.Session_Token, 0);
                NetworkManager.GET<FriendsEndpointModel.FriendsListResponseModel>(NetworkManager.NetworkEndpoints.Friends(), NetworkManager.APITokenType.Session_Token, 0);
            }
        }

        /// Takes the gifts and requests a new session came with.
        public void Refresh(GiftsEndpointModel.GiftResponseModel[] gifts, GiftsEndpointModel.GiftResponseModel[] requests)
        {
            UpdateGifts(gifts);
            UpdateRequests(requests);
        }

        public void UpdateGifts(GiftsEndpointModel.GiftResponseModel[] items)
        {
            Fill(Gifts, GiftModel.GiftType.Send, items);
            GiftCount.ChangeValue(Count(Gifts));
        }

        public void UpdateRequests(GiftsEndpointModel.GiftResponseModel[] items)
        {
            Fill(Requests, GiftModel.GiftType.Request, items);
            RequestCount.ChangeValue(Count(Requests));
        }

        public void UpdateFriends(FriendsEndpointModel.FriendResponseModel[] items)
        {
            Friends.Clear();
            if (items != null)
            {
                foreach (FriendsEndpointModel.FriendResponseModel item in items)
                {
                    Friends[item.id] = new FriendModel(item);
                }
            }
        }

        public FriendModel FindFriendModel(int friendId)
        {
            FriendModel friend;
            Friends.TryGetValue(friendId, out friend);
            return friend;
        }

        public void SendGift(string itemName, int recipientId)
        {
            Send(NetworkManager.NetworkEndpoints.Gifts(), itemName, recipientId);
        }

        public void SendRequest(string itemName, int recipientId)
        {
            Send(NetworkManager.NetworkEndpoints.Requests(), itemName, recipientId);
        }

        /// Accepts as many gifts of the item as the game allows (GetGiftAcceptCount), oldest first.
        public void AcceptGiftsOfType(string itemName)
        {
            List<GiftModel> gifts;
            if (Gifts.TryGetValue(itemName, out gifts))
            {
                int acceptCount = Math.Min(GetGiftAcceptCount(itemName), gifts.Count);
                for (int i = 0; i < acceptCount; i++)
                {
                    GiftModel gift = gifts[0];
                    gifts.RemoveAt(0);
                    Accept(gift, NetworkManager.NetworkEndpoints.Gifts());
                }
                if (gifts.Count == 0)
                {
                    Gifts.Remove(itemName);
                }
                GiftCount.ChangeValue(Count(Gifts));
                BaseManager<PlayerDataManager>.Instance.SaveData(true);
            }
        }

        /// Answers every request for the item.
        public void AcceptRequestsOfType(string itemName)
        {
            List<GiftModel> requests;
            if (Requests.TryGetValue(itemName, out requests))
            {
                Requests.Remove(itemName);
                foreach (GiftModel request in requests)
                {
                    Accept(request, NetworkManager.NetworkEndpoints.Requests());
                }
                RequestCount.ChangeValue(Count(Requests));
            }
        }

        /// How many gifts of the item the player may accept now.
        protected virtual int GetGiftAcceptCount(string itemName)
        {
            return int.MaxValue;
        }

        /// What accepting the gift (or answering the request) does for the game.
        protected virtual void ProcessGiftAccept(GiftModel gift)
        {
        }

        private void Accept(GiftModel gift, string endpoint)
        {
            ProcessGiftAccept(gift);

            // the gift is used up: remove it on the server
            NetworkManager.DELETE<GiftsEndpointModel.GiftListResponse>(endpoint + "/" + gift.Data.id, NetworkManager.APITokenType.Session_Token, 0);

            if (AcceptGiftCallback != null)
            {
                AcceptGiftCallback(gift);
            }
        }

        /// Posts a gift or request; once the server has answered, SendGiftCallback gets the item name (empty if it failed).
        private void Send(string endpoint, string itemName, int recipientId)
        {
            NetworkManager.POST<GiftsEndpointModel.GiftResponseModel>(endpoint, NetworkManager.APITokenType.Session_Token, CreateGiftRequest(itemName, recipientId), 0,
                (ITask task) =>
                {
                    if (SendGiftCallback != null)
                    {
                        SendGiftCallback(task.FinishingState == TaskUtil.FinishingState.Successful ? itemName : string.Empty, recipientId);
                    }
                });
        }

        private static string CreateGiftRequest(string itemName, int recipientId)
        {
            GiftsEndpointModel.Request request = new GiftsEndpointModel.Request();
            request.recipient = recipientId;
            request.item = itemName;
            request.quantity = 1;
            return JsonConvert.SerializeObject(request);
        }

        private static void Fill(Dictionary<string, List<GiftModel>> inbox, GiftModel.GiftType type, GiftsEndpointModel.GiftResponseModel[] items)
        {
            inbox.Clear();
            if (items != null)
            {
                foreach (GiftsEndpointModel.GiftResponseModel item in items)
                {
                    if (!inbox.ContainsKey(item.item))
                    {
                        inbox.Add(item.item, new List<GiftModel>());
                    }
                    inbox[item.item].Add(new GiftModel(type, item));
                }
            }
        }

        private static int Count(Dictionary<string, List<GiftModel>> inbox)
        {
            int count = 0;
            foreach (List<GiftModel> list in inbox.Values)
            {
                count += list.Count;
            }
            return count;
        }
    }
}

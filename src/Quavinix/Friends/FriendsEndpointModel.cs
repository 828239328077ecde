/*
 * Defines the JSON shapes for the friends endpoint, an empty request and a paged list of friends,
 * and a payload handler that passes the received friends to the gifting manager.
 */
using UnityEngine;

using Quavinix;
public class FriendsEndpointModel
{
    // FriendsEndpointModel
    public FriendsEndpointModel() { }

    #region Request
    public class Request
    {
        public Request() { }
    }
    #endregion

    #region Response
    public class FriendsListResponseModel : GenericResponse
    {
        public int totalCount;
        public FriendResponseModel[] items;
    }

    public class FriendResponseModel
    {
        public int id;
        public string name = string.Empty;
        public string icon = string.Empty;
        public bool canSendGift;
        public bool canSendRequest;
    }
    #endregion

    public class PayloadHandler : IEndpointPayloadHandler
    {
        public PayloadHandler()
        {

        }

        /// <summary>
        /// Casts the response to FriendsListResponseModel and hands its items array to
        /// GiftingManager.UpdateFriends; totalCount is not used.
        /// </summary>
        public void HandlePayload(IResponseData payload)
        {
            FriendsListResponseModel sessionPayload = payload as FriendsListResponseModel;
            BaseManager<GiftingManager>.Instance.UpdateFriends(sessionPayload.items);
        }
    }
}

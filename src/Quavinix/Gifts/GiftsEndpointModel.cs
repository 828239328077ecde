/*
 * Defines the request for sending an item to a recipient, the response shapes for a single gift
 * and a gift list, and two payload handlers. Both handlers read the same GiftListResponse shape.
 * GiftPayloadHandler forwards its items to GiftingManager as gifts and RequestPayloadHandler as
 * requests, so the handler chosen decides how the same list is stored.
 */
using UnityEngine;

using Quavinix;

//  GiftsEndpointModel
public class GiftsEndpointModel
{
    public GiftsEndpointModel() { }

    // Request
    #region Request
    public class Request
    {
        /// <summary>
        /// The recipient is an integer id, the same kind of id as GiftSenderModel.id and
        /// FriendResponseModel.id.
        /// </summary>
        public int recipient;
        public string item = string.Empty;
        public int quantity;
        public string message = string.Empty;
    }
    #endregion

    // Response
    #region Response
    public class GiftResponseModel : GenericResponse
    {
        /// <summary>
        /// Recipient and sender share the GiftSenderModel shape of id, name and icon; the session
        /// response reuses GiftResponseModel for its gifts and requests arrays.
        /// </summary>
        public GiftSenderModel recipient;
        public int quantity;
        public GiftSenderModel sender;
        public string created = string.Empty;
        public string item = string.Empty;
        public string message = string.Empty;
    }

    public class GiftSenderModel
    {
        public int id;
        public string name = string.Empty;
        public string icon = string.Empty;
    }

    public class GiftListResponse : GenericResponse
    {
        public bool deleted;
        public int totalCount;
        public GiftResponseModel[] items;
        public string created = string.Empty;

        public override string ToString()
        {
            string result = base.ToString();

            return string.Format("{0}, created: {1}, deleted: {3}, totalCount: {4}",
            result,
            this.created,
            this.updated,
            this.deleted,
            this.totalCount);
        }
    }
    #endregion

    public class GiftPayloadHandler : IEndpointPayloadHandler
    {
        public GiftPayloadHandler()
        {

        }

        /// <summary>
        /// Passes the list items to GiftingManager.UpdateGifts.
        /// </summary>
        public void HandlePayload(IResponseData payload)
        {
            GiftListResponse sessionPayload = payload as GiftListResponse;
            BaseManager<GiftingManager>.Instance.UpdateGifts(sessionPayload.items);
        }
    }

    public class RequestPayloadHandler : IEndpointPayloadHandler
    {
        public RequestPayloadHandler()
        {

        }

        /// <summary>
        /// Same cast as GiftPayloadHandler, but the items go to UpdateRequests.
        /// </summary>
        public void HandlePayload(IResponseData payload)
        {
            GiftListResponse sessionPayload = payload as GiftListResponse;
            BaseManager<GiftingManager>.Instance.UpdateRequests(sessionPayload.items);
        }
    }
}

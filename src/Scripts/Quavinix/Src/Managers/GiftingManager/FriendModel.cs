using System;
using UnityEngine;

/// <summary>
/// A friend of the player (from the server's friend list or a gift's sender) and whether a gift or request can be sent to them.
/// Profile pictures are not downloaded in this build: ProfileSprite stays empty and OnIconLoaded is never raised.
/// </summary>
public class FriendModel
{
    public int ID;
    public string Name = string.Empty;
    public bool CanSendGift;
    public bool CanSendRequest;
    public Sprite ProfileSprite;

    public event Action OnIconLoaded;

    public FriendModel(FriendsEndpointModel.FriendResponseModel friend)
    {
        ID = friend.id;
        Name = friend.name;
        CanSendGift = friend.canSendGift;
        CanSendRequest = friend.canSendRequest;
    }

    public FriendModel(GiftsEndpointModel.GiftSenderModel sender)
    {
        ID = sender.id;
        Name = sender.name;
    }
}

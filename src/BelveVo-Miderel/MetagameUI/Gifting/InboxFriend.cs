/*
 * Shows one gift sender's profile picture in an inbox row. If the FriendModel's sprite is not
 * ready yet, it waits for the model's icon-loaded event.
 */
using UnityEngine;
using UnityEngine.UI;

public class InboxFriend : MonoBehaviour
{
    public Image ProfilePicture;

    [HideInInspector] public FriendModel Friend;
    [HideInInspector] public string GiftId = string.Empty;

    public void Initialize(string giftId, FriendModel friend)
    {
        GiftId = giftId;
        Friend = friend;

        if (Friend.ProfileSprite != null)
        {
            ProfilePicture.sprite = Friend.ProfileSprite;
        }
        else
        {
            Friend.OnIconLoaded += OnProfilePictureLoaded;
        }
    }

    /// <summary>
    /// Unsubscribes so that a later icon load does not touch the image of this destroyed row.
    /// </summary>
    public void OnDestroy()
    {
        if (Friend != null)
        {
            Friend.OnIconLoaded -= OnProfilePictureLoaded;
        }
    }

    private void OnProfilePictureLoaded()
    {
        if (Friend.ProfileSprite != null)
        {
            ProfilePicture.sprite = Friend.ProfileSprite;
        }
    }
}

/*
 * Shows one Facebook app request with its message and the sender's picture, and accepts it through
 * FacebookManager when the row's button is clicked. The avatar comes from the first UserFriends
 * entry whose user id equals the request's friend id; with no match the image is left unchanged.
 * After the accept callback, the row passes its own GameObject to the removal callback given at
 * Initialize.
 */
using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InboxGiftView : MonoBehaviour
{
    public TextMeshProUGUI MessageText;
    public GameObject AvatarImage;

    private Button _button;
    private string _requestID;
    Action<GameObject> _onRemove;


    public void Initialize(FacebookManager.AppRequestData gift, Action<GameObject> onRemoveGift)
    {
        _button = GetComponent<Button>();

        _requestID = gift._requestID;
        _onRemove = onRemoveGift;

        if (_button)
        {
            _button.onClick.AddListener(OnClick);
        }

        if (MessageText)
        {
            MessageText.text = gift._messageString;
        }

        if (AvatarImage)
        {
            foreach (FacebookManager.FriendData friend in BaseManager<FacebookManager>.Instance.UserFriends)
            {
                if (friend._userID == gift._friendID)
                {
                    Image avatar = AvatarImage.GetComponent<Image>();
                    avatar.sprite = friend._picture;

                    break;
                }
            }
        }
    }

    public void OnDestroy()
    {
        if (_button)
        {
            _button.onClick.RemoveListener(OnClick);
        }
    }

    public void OnClick()
    {
        Debug.Log("OnGiftClicked: " + _requestID);
        BaseManager<FacebookManager>.Instance.AcceptGift(_requestID, OnGiftAccepted);
    }

    public void OnGiftAccepted(string giftData)
    {
        // The returned gift data is not read; the owner of the callback decides what happens to
        // the row.
        _onRemove(this.transform.gameObject);
    }
}

/*
 * Builds one inbox row that groups every gift or request sharing a gift type and item name, with
 * one InboxFriend child per gift. Initialize picks a chunk kind from the item name and gift type,
 * spawns the friend children, then fills the body, banner and button texts and the icons from that
 * kind. The action button asks GiftingManager to accept the whole group by item name. Friend
 * children are removed one at a time through RemoveGift. When the last one goes, the chunk plays
 * its outro animation and then hands itself to the removal callback given at Initialize.
 */
using System.Collections.Generic;
using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InboxChunk : MonoBehaviour
{
    /// <summary>
    /// Public so the owning dialog can match accepted gifts back to this chunk; it is set only in
    /// Initialize.
    /// </summary>
    [HideInInspector] public GiftModel.GiftType GiftType;

    public GameObject CollectHeartImage;
    public GameObject SendRequestedHeartImage;
    public GameObject CRMIcon;
    public Color PlayerNameColor;
    public TextMeshProUGUI BodyText;
    public TextMeshProUGUI BannerText;
    public Button ActionButton;

    public GameObject FriendContainer;
    public GameObject FriendPrefab;

    [HideInInspector] public string ItemName = string.Empty;
    /// <summary>
    /// Animator parameter names: BannerTrigger is used as a bool parameter and OutroTrigger as a
    /// trigger.
    /// </summary>
    public string BannerTrigger = string.Empty;
    public string OutroTrigger = string.Empty;
    private Animator _animator;

    /// <summary>
    /// Decides every text, icon and action below; it is chosen once in Initialize.
    /// </summary>
    private ChunkType _type;
    /// <summary>
    /// One entry per gift in the group. GetBodyText reads the first entry, so the list must not be
    /// empty whenever the texts are built.
    /// </summary>
    private List<InboxFriend> _friends = new List<InboxFriend>();
    private Action<InboxChunk> _removeChunkCallback;

    #region Public
    /// <summary>
    /// Must run before any other member, because it sets the animator, the kind and the friend list
    /// that they all rely on.
    /// </summary>
    public void Initialize(GiftModel.GiftType giftType, string itemName, List<GiftModel> giftList, Action<InboxChunk> removeCallback)
    {
        _animator = GetComponent<Animator>();

        ItemName = itemName;
        GiftType = giftType;
        _removeChunkCallback = removeCallback;

        // A heart item maps to a kind by its gift type, while any other item only gets a kind for
        // CRM gifts. In every other case _type keeps its default value, ReceivedHeart.
        if (ItemName == HugoGiftingManager.HEART_GIFT)
        {
            if (GiftType == GiftModel.GiftType.Gift)
            {
                _type = ChunkType.ReceivedHeart;
            }
            else if (GiftType == GiftModel.GiftType.CRM_Gift)
            {
                _type = ChunkType.ReceivedCRMGift;
            }
            else if (GiftType == GiftModel.GiftType.Request)
            {
                _type = ChunkType.RequestedHeart;
            }
        }
        else
        {
            if (GiftType == GiftModel.GiftType.CRM_Gift)
            {
                _type = ChunkType.ReceivedCRMGift;
            }
        }

        TextMeshProUGUI actionButtonText = ActionButton.GetComponentInChildren<TextMeshProUGUI>();

        foreach (GiftModel gift in giftList)
        {
            // A sender the manager does not know still gets a row, built from the sender data
            // carried on the gift.
            FriendModel friend = BaseManager<GiftingManager>.Instance.FindFriendModel(gift.Data.sender.id);

            if (friend == null)
            {
                friend = new FriendModel(gift.Data.sender);
            }

            GameObject go = GameObject.Instantiate(FriendPrefab, FriendContainer.transform);
            InboxFriend inboxFriend = go.GetComponent<InboxFriend>();
            // Each friend row keeps its gift id, which RemoveGift later matches against.
            inboxFriend.Initialize(gift.Data.id, friend);

            _friends.Add(inboxFriend);
        }

        // The texts are built only after the loop, because the singular or plural wording depends
        // on the final friend count.
        BodyText.text = GetBodyText();
        BannerText.text = GetBannerText();
        actionButtonText.text = GetButtonText();

        CollectHeartImage.SetActive(_type == ChunkType.ReceivedHeart);
        SendRequestedHeartImage.SetActive(_type == ChunkType.RequestedHeart);
        CRMIcon.SetActive(_type == ChunkType.ReceivedCRMGift);

        // CRM gifts put the gifted item's inventory sprite on CollectHeartImage.
        if (_type == ChunkType.ReceivedCRMGift)
        {
            HugoStoreManager man = BaseManager<StoreManager>.Instance as HugoStoreManager;
            Image CollectHeartImageImage = CollectHeartImage.GetComponent<Image>();
            CollectHeartImageImage.sprite = CommonDialogUtils.GetInventoryItemSprite(ItemName); 
        }

        // Sets the banner and the action button's enabled state from the player's current lives.
        TryShowBanner();
    }

    /// <summary>
    /// Accepts the whole group at once by item name, and both received kinds make the same call.
    /// The button is disabled afterwards so it cannot be pressed again. The friend rows only
    /// disappear as RemoveGift is called for each gift.
    /// </summary>
    public void OnActionPressed()
    {
        switch (_type)
        {
            case ChunkType.ReceivedHeart:
                BaseManager<GiftingManager>.Instance.AcceptGiftsOfType(ItemName);
                break;
            case ChunkType.ReceivedCRMGift:
                BaseManager<GiftingManager>.Instance.AcceptGiftsOfType(ItemName);
                break;
            case ChunkType.RequestedHeart:
                BaseManager<GiftingManager>.Instance.AcceptRequestsOfType(ItemName);
                break;
        }

        ActionButton.enabled = false;
    }

    /// <summary>
    /// Removes the friend row whose gift id matches. An id with no match removes nothing, but it
    /// still refreshes the texts, or starts the outro if the list is already empty.
    /// </summary>
    public void RemoveGift(string giftId)
    {
        foreach (InboxFriend friend in _friends)
        {
            if (friend.GiftId == giftId)
            {
                Destroy(friend.gameObject);
                // The break that follows this Remove stops the foreach before it would move on
                // over the changed list.
                _friends.Remove(friend);

                // Once a request has been answered, the friend's CanSendRequest flag is cleared.
                if (friend.Friend != null && _type == ChunkType.RequestedHeart)
                {
                    friend.Friend.CanSendRequest = false;
                }

                break;
            }
        }

        // With no friends left, the chunk plays its outro and leaves the dialog only when the
        // AnimationCallback behaviour on the animator reports back. Otherwise the body text is
        // rebuilt for the smaller count and the banner is checked again.
        if (_friends.Count == 0)
        {
            _animator.SetTrigger(OutroTrigger);

            AnimationCallback animCallback = _animator.GetBehaviour<AnimationCallback>();
            animCallback.CallbackFunc += OnOutroAnimComplete;
        }
        else
        {
            BodyText.text = GetBodyText();
            TryShowBanner();
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Builds TextMeshPro rich text: the first friend's name coloured with PlayerNameColor, then a
    /// phrase for the kind. Example: one friend named N with a received heart gives "Your friend
    /// &lt;color=#..&gt;N&lt;/color&gt; sent you a life!", while three friends give
    /// "&lt;color=#..&gt;N&lt;/color&gt; and other friends sent you lives!".
    /// </summary>
    private string GetBodyText()
    {
        string bodyText = string.Empty;
        string friendName = _friends[0].Friend.Name;
        string sentRequestedSegment = string.Empty;

        switch (_type)
        {
            case ChunkType.ReceivedHeart:
                sentRequestedSegment = string.Format("sent you {0}", (_friends.Count == 1) ? "a life" : "lives");
                break;
            case ChunkType.RequestedHeart:
                sentRequestedSegment = string.Format("requested {0} from you", (_friends.Count == 1) ? "a life" : "lives");
                break;
            case ChunkType.ReceivedCRMGift:
                sentRequestedSegment = string.Format("sent you {0}", (BaseManager<StoreManager>.Instance as HugoStoreManager).GetDisplayNameForInventoryKey(ItemName));
                break;
        }

        if (_friends.Count == 1)
        {
            bodyText = string.Format("Your friend <color=#{0}>{1}</color> {2}!", ColorUtility.ToHtmlStringRGBA(PlayerNameColor), friendName, sentRequestedSegment);
        }
        else
        {
            bodyText = string.Format("<color=#{0}>{1}</color> and other friends {2}!", ColorUtility.ToHtmlStringRGBA(PlayerNameColor), friendName, sentRequestedSegment);
        }

        return bodyText;
    }

    /// <summary>
    /// Only received hearts carry a banner message; every other kind returns an empty string.
    /// </summary>
    private string GetBannerText()
    {
        string bannerText = string.Empty;

        switch (_type)
        {
            case ChunkType.ReceivedHeart:
                if (_friends.Count == 1)
                {
                    bannerText = "You may collect this when you have fewer than 5 Lives!";
                }
                else
                {
                    bannerText = "You may collect these when you have fewer than 5 Lives!";
                }
                break;
            case ChunkType.RequestedHeart:
                break;
        }

        return bannerText;
    }

    /// <summary>
    /// Received kinds read ACCEPT and requests read SEND.
    /// </summary>
    private string GetButtonText()
    {
        string buttonText = string.Empty;
        switch (_type)
        {
            case ChunkType.ReceivedHeart:
                buttonText = "ACCEPT";
                break;
            case ChunkType.ReceivedCRMGift:
                buttonText = "ACCEPT";
                break;
            case ChunkType.RequestedHeart:
                buttonText = "SEND";
                break;
        }

        return buttonText;
    }

    /// <summary>
    /// For received hearts, the banner shows and the button turns off when the player holds 5 or
    /// more lives: 4 lives gives banner false with the button enabled, and 5 gives banner true with
    /// the button disabled. Other kinds always hide the banner and enable the button. Because this
    /// runs again after each RemoveGift, it can re-enable a button that OnActionPressed disabled.
    /// </summary>
    private void TryShowBanner()
    {
        if (_type == ChunkType.ReceivedHeart)
        {
            HugoPlayerDataManager playerManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
            HugoPlayerModel player = playerManager.GetPlayerModel();
            ulong lives = player.TotalAmount(InventoryDataModel.InventoryItemType.Lives);

            bool banner = lives >= 5;
            _animator.SetBool(BannerTrigger, banner);
            ActionButton.enabled = !banner;
        }
        else
        {
            _animator.SetBool(BannerTrigger, false);
            ActionButton.enabled = true;
        }
    }

    /// <summary>
    /// Called from the animator's AnimationCallback after the outro. In InboxDialogView, the
    /// callback passed to Initialize removes this chunk from the list and destroys it.
    /// </summary>
    private void OnOutroAnimComplete(Animator anim)
    {
        if (_removeChunkCallback != null)
        {
            _removeChunkCallback(this);
        }
    }

    private enum ChunkType
    {
        ReceivedHeart,
        RequestedHeart,
        ReceivedCRMGift   
    }

    #endregion
}

/*
 * Lists friends who can still receive a life gift or a life request, depending on the dialog type
 * passed to Construct. Each friend gets a toggle row, and there is also a select-all toggle. The
 * action button sends to every checked row and counts the pending sends. The gifting manager's
 * send callback removes the matching row, marks that friend as done for this type and lowers the
 * count, closing the dialog when none remain. Close is refused while sends are pending. A shared
 * flag stops the select-all and row toggle handlers from re-triggering each other.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Quavinix;

public class FriendsDialog : OverlayUIDialog
{
    public TextMeshProUGUI TitleText;
    
    public GameObject FriendContainer;
    public GameObject FriendPrefab;
    public GameObject NoFriendsContainer;
    public GameObject CantGiftContainer;

    public UnityEngine.UI.Toggle SelectAllToggle;

    public Button SendLifeButton;
    public Button RequestLifeButton;
    public Button OKButton;

    /// <summary>
    /// Rows are built in Construct, shrink as sends succeed, and are destroyed in
    /// InternalCloseDialog.
    /// </summary>
    List<FriendChunk> _friends = new List<FriendChunk>();
    /// <summary>
    /// Set while one toggle handler changes other toggles, so the handlers those changes trigger
    /// return at once.
    /// </summary>
    bool _ignoreToggle;
    /// <summary>
    /// Number of sends still awaiting a callback; while it is positive, the dialog cannot be
    /// closed.
    /// </summary>
    int _giftsSent;

    public enum DialogType { Send, Request }
    DialogType _type;

    //callbacks
    public override void Construct(params object[] data)
    {
        // data[0] must be a DialogType; it filters the friends and picks the title, the message
        // and the action button.
        _type = (DialogType)data[0];

        var menuFriends = BaseManager<GiftingManager>.Instance.Friends;
        var numFriends = menuFriends.Count;
        // Counts all friends, which tells "no friends at all" apart from "none left to gift".
        var haveFriends = numFriends > 0;

        foreach (var f in menuFriends)
        {
            // Example: a Send dialog builds rows only for friends with CanSendGift, so a friend
            // already gifted today gets no row.
            if ((_type == DialogType.Send && f.Value.CanSendGift) || (_type == DialogType.Request && f.Value.CanSendRequest))
            {
                var chunk = Instantiate(FriendPrefab, FriendContainer.transform).GetComponent<FriendChunk>();
                chunk.Initialize(f.Value, OnFriendToggle);
                _friends.Add(chunk);
            }
        }

        var friendsAvailable = _friends.Count > 0;

        string title = string.Empty;
        string alreadyGiftedLabel = string.Empty;
        switch (_type)
        {
            case DialogType.Send:
                title = "SEND LIVES!";
                alreadyGiftedLabel = "You already sent lives to all your friends today. Come back tomorrow.";
                break;

            case DialogType.Request:
                title = "REQUEST LIVES!";
                alreadyGiftedLabel = "You already requested lives from all your friends today. Come back tomorrow.";
                break;
        }

        if (NoFriendsContainer != null)
        {
            NoFriendsContainer.gameObject.SetActive(!haveFriends);
        }

        if (CantGiftContainer != null)
        {
            // Shown only when friends exist but none passed the filter, for example 4 friends who
            // were all gifted today.
            CantGiftContainer.gameObject.SetActive(haveFriends && !friendsAvailable);

            TextMeshProUGUI tmp = CantGiftContainer.GetComponentInChildren<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.text = alreadyGiftedLabel;
            }
        }

        if (TitleText != null)
        {
            TitleText.text = title;
        }

        if (SelectAllToggle != null)
        {
            SelectAllToggle.gameObject.SetActive(_friends.Count > 0);
            SelectAllToggle.isOn = true;
        }

        if (SendLifeButton != null)
        {
            // Each action button appears only for its own type and only when there is someone to
            // send to; the OK button replaces them when the list is empty.
            SendLifeButton.gameObject.SetActive(_type == DialogType.Send && _friends.Count > 0);
        }

        if (RequestLifeButton != null)
        {
            RequestLifeButton.gameObject.SetActive(_type == DialogType.Request && _friends.Count > 0);
        }

        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(_friends.Count == 0);
        }

        //make sure buttons are re-enabled
        SendLifeButton.enabled = true;
        // Re-enables the action buttons, which OnActionPressed disables while sends are pending.
        RequestLifeButton.enabled = true;
    }

    protected override void InternalShowDialog()
    {
        // Subscribed on show and removed on close, so send results are handled only while the
        // dialog is open.
        BaseManager<GiftingManager>.Instance.SendGiftCallback += OnSendSuccess;
    }

    protected override void InternalCloseDialog()
    {
        BaseManager<GiftingManager>.Instance.SendGiftCallback -= OnSendSuccess;

        foreach (FriendChunk c in _friends)
        {
            Destroy(c.gameObject);
        }
        _friends.Clear();
    }

    void OnSendSuccess(string itemName, int userID)
    {
        // An empty item name skips removing the row, but the callback still counts toward the
        // pending total below.
        if (!string.IsNullOrEmpty(itemName))
        {
            //remove chunk from list
            foreach (FriendChunk chunk in _friends)
            {
                if (chunk.Friend.ID == userID)
                {
                    Destroy(chunk.gameObject);
                    // The break right after Remove stops the foreach from moving on over the
                    // changed list.
                    _friends.Remove(chunk);

                    //update friend
                    if (chunk.Friend != null)
                    {
                        switch (_type)
                        {
                            case DialogType.Send:
                                // Updates the friend model the row was built from, which is the
                                // flag Construct's filter reads, so a reopened dialog leaves this
                                // friend out.
                                chunk.Friend.CanSendGift = false;
                                break;

                            case DialogType.Request:
                                chunk.Friend.CanSendRequest = false;
                                break;
                        }
                    }
                    break;
                }
            }

            // Recomputes the select-all and button state for the rows that remain.
            OnFriendToggle();
        }

        // Example: three sends give a count of 3; the third callback brings it to 0 and closes the
        // dialog.
        _giftsSent--;
        if (_giftsSent <= 0)
        {
            OnClosePressed();
        }
    }
    
    //inspector
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        //disable close button after mailing so requests except (can't have null callbacks)
        if (_giftsSent > 0)
        {
            // Still plays the close sound, but keeps the dialog open until every pending send
            // reports back.
            return;
        }

        UIDialogManager.CloseDialog(DialogKey);
    }

    public void OnInvitePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        if (BaseManager<FacebookManager>.Instance != null)
        {
            BaseManager<FacebookManager>.Instance.InviteFriends(null);
        }
    }

    public void OnActionPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        switch (_type)
        {
            case DialogType.Send:
                foreach (FriendChunk c in _friends)
                {
                    if (c.GetToggle())
                    {
                        // Each checked row sends one heart gift and adds one to the pending count.
                        BaseManager<GiftingManager>.Instance.SendGift(Quavinix.HugoGiftingManager.HEART_GIFT, c.Friend.ID);
                        _giftsSent++;
                    }
                }
                break;

            case DialogType.Request:
                foreach (FriendChunk c in _friends)
                {
                    if (c.GetToggle())
                    {
                        BaseManager<GiftingManager>.Instance.SendRequest(Quavinix.HugoGiftingManager.HEART_GIFT, c.Friend.ID);
                        _giftsSent++;
                    }
                }
                break;
        }

        if (_giftsSent > 0)
        {
            // Disabled so a second press cannot send again while callbacks are pending.
            SendLifeButton.enabled = false;
            RequestLifeButton.enabled = false;
        }
    }

    public void OnSelectAllToggle(bool value)
    {
        if (_ignoreToggle)
        {
            return;
        }

        // Setting each row's toggle can call OnFriendToggle through the row; the flag makes that
        // call return instead of recomputing mid-loop.
        _ignoreToggle = true;

        foreach (FriendChunk c in _friends)
        {
            c.SetToggle(value);
        }

        // The buttons are usable only when rows exist and all of them are now selected.
        SendLifeButton.enabled = _friends.Count > 0 && value;
        RequestLifeButton.enabled = _friends.Count > 0 && value;

        _ignoreToggle = false;
    }

    void OnFriendToggle()
    {
        if (_ignoreToggle)
        {
            return;
        }

        // Example: three rows with two checked give allSelected false and someSelected true, so
        // select-all turns off and sending stays enabled.
        bool allSelected = true;
        bool someSelected = false;
        foreach (FriendChunk c in _friends)
        {
            if (c.GetToggle())
            {
                someSelected = true;
            }
            else
            {
                allSelected = false;
            }
        }

        _ignoreToggle = true;

        // Changing select-all can raise OnSelectAllToggle, and the flag stops that call from
        // resetting every row.
        SelectAllToggle.isOn = allSelected;
        SendLifeButton.enabled = someSelected;
        RequestLifeButton.enabled = someSelected;

        _ignoreToggle = false;
    }
}

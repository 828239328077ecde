/*
 * Inbox dialog that lists pending gifts and requests from GiftingManager as InboxChunk rows and
 * keeps them in step with accepted gifts. On show it builds one chunk per item name: heart gifts
 * as Gift, other items as CRM_Gift, and every request entry as Request. It then subscribes to
 * AcceptGiftCallback. Each accepted gift is routed to the matching chunks, which drop the friend
 * row and, once empty, call back so the dialog forgets and destroys them. Closing removes the
 * button listeners, destroys every remaining chunk and unsubscribes.
 */
using System.Collections.Generic;
using Quavinix;
using UnityEngine;
using UnityEngine.UI;

public class InboxDialogView : OverlayUIDialog
{
    public GameObject GiftContainer;
    public GameObject GiftPrefab;
    public Button CloseButton;
    public Button RequestButton;
    public Button SendButton;
    public GameObject EmptyInboxContainer;
    public Button StoreButton;

    /// <summary>
    /// Chunks currently shown; if this list is empty after showing, the empty-inbox panel becomes
    /// visible.
    /// </summary>
    private List<InboxChunk> _gifts = new List<InboxChunk>();

    #region BaseUIDialogView

    protected override void InternalShowDialog()
    {
        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnClosePressed);
        }

        if (RequestButton)
        {
            RequestButton.onClick.AddListener(OnRequestPressed);
        }

        if (SendButton)
        {
            SendButton.onClick.AddListener(OnSendPressed);
        }

        // Without a gifting manager nothing is listed, so the empty-inbox panel is shown.
        if (BaseManager<GiftingManager>.Instance != null)
        {
            foreach (KeyValuePair<string, List<GiftModel>> kvp in BaseManager<GiftingManager>.Instance.Gifts)
            {
                if (kvp.Key.Equals(HugoGiftingManager.HEART_GIFT))
                {
                    CreateInboxChunk(GiftModel.GiftType.Gift, kvp.Key, kvp.Value);
                }
                else
                {
                    CreateInboxChunk(GiftModel.GiftType.CRM_Gift, kvp.Key, kvp.Value);
                }
            }

            foreach (KeyValuePair<string, List<GiftModel>> kvp in BaseManager<GiftingManager>.Instance.Requests)
            {
                CreateInboxChunk(GiftModel.GiftType.Request, kvp.Key, kvp.Value);
            }

            BaseManager<GiftingManager>.Instance.AcceptGiftCallback += OnGiftAccepted;
        }

        // Counts only chunks that were actually created, since CreateInboxChunk skips item names
        // whose list is empty.
        EmptyInboxContainer.gameObject.SetActive(_gifts.Count == 0);
    }
    protected override void InternalCloseDialog()
    {
        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnClosePressed);
        }

        if (RequestButton)
        {
            RequestButton.onClick.RemoveListener(OnRequestPressed);
        }

        if (SendButton)
        {
            SendButton.onClick.RemoveListener(OnSendPressed);
        }

        // The chunks are destroyed and then the list is cleared, so the next show starts from an
        // empty list.
        foreach (InboxChunk chunk in _gifts)
        {

            Destroy(chunk.gameObject);
        }

        _gifts.Clear();

        if (BaseManager<GiftingManager>.Instance != null)
        {
            BaseManager<GiftingManager>.Instance.AcceptGiftCallback -= OnGiftAccepted;
        }
    }

    #endregion

    #region Public
    private void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
    }

    private void OnRequestPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        UIDialogManager.ShowDialog("FriendsDialog", FriendsDialog.DialogType.Request);
    }

    private void OnSendPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        UIDialogManager.ShowDialog("FriendsDialog", FriendsDialog.DialogType.Send);
    }

    public void OnInvitePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        // Inviting does nothing when no Facebook manager exists.
        if (BaseManager<FacebookManager>.Instance != null)
        {
            BaseManager<FacebookManager>.Instance.InviteFriends(null);
        }
    }

    public void OnStorePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        HugoStoreManager.Show(HugoStoreManager.Context.Hearts, "inbox_ui");
    }

    #endregion

    #region Private
    private void CreateInboxChunk(GiftModel.GiftType giftType, string itemName, List<GiftModel> giftList)
    {
			// Empty lists create no chunk, which InboxChunk depends on because its body text reads
			// the first friend.
			if(giftList.Count > 0)
			{
        GameObject go = GameObject.Instantiate(GiftPrefab, GiftContainer.transform);
        InboxChunk chunk = go.GetComponent<InboxChunk>();
        chunk.Initialize(giftType, itemName, giftList, OnInboxChunkRemoved);

        _gifts.Add(chunk);
			}
    }

    /// <summary>
    /// A chunk matches when both its type and its item name equal the gift's. A CRM_Gift chunk also
    /// matches a gift of any type with the same item name. Example: an accepted heart Request
    /// reaches only the heart Request chunk, not the heart Gift chunk.
    /// </summary>
    private void OnGiftAccepted(GiftModel gift)
    {
        if (gift != null)
        {
            foreach (InboxChunk chunk in _gifts)
            {

                if (chunk.GiftType == gift.Type && chunk.ItemName == gift.Data.item)
                {
                    chunk.RemoveGift(gift.Data.id);
                }
                else if (chunk.GiftType == GiftModel.GiftType.CRM_Gift && chunk.ItemName == gift.Data.item)
                {
                    chunk.RemoveGift(gift.Data.id);
                }
            }
        }
    }

    /// <summary>
    /// Called by a chunk after its outro; the chunk is taken out of the list before it is
    /// destroyed.
    /// </summary>
    private void OnInboxChunkRemoved(InboxChunk chunk)
    {
        _gifts.Remove(chunk);
        Destroy(chunk.gameObject);
    }

    #endregion
}

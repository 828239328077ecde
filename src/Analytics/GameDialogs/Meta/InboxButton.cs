/*
 * Inbox icon that shows the combined gift and request count. Init wires the click, shows the
 * current total and subscribes to both counters' change events; OnDestroy unsubscribes them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using Quavinix;

public class InboxButton : MonoBehaviour
{
	Button _button;

    public GameObject InboxEmpty;
    public GameObject InboxFull;
    public TextMeshProUGUI GiftCountText;

	public void OnDestroy()
	{
		BaseManager<GiftingManager>.Instance.GiftCount.ChangedEvent -= OnUpdateGiftCount;
		BaseManager<GiftingManager>.Instance.RequestCount.ChangedEvent -= OnUpdateGiftCount;
	}

	public void Init(UnityAction clickCallback)
	{
		if (_button == null)
		{
			// Looked up once and cached for later Init calls.
			_button = GetComponentInChildren<Button>();
		}

		if (_button != null)
		{
			_button.onClick.AddListener(clickCallback);
		}

		SetNumGifts(BaseManager<GiftingManager>.Instance.GiftCount + BaseManager<GiftingManager>.Instance.RequestCount);

		BaseManager<GiftingManager>.Instance.GiftCount.ChangedEvent += OnUpdateGiftCount;
		BaseManager<GiftingManager>.Instance.RequestCount.ChangedEvent += OnUpdateGiftCount;
	}

	public void OnUpdateGiftCount(int curGifts, int prevGifts)
	{
		// The event's arguments are ignored; the total is read again, so a change to either
		// counter updates the sum.
		SetNumGifts(BaseManager<GiftingManager>.Instance.GiftCount + BaseManager<GiftingManager>.Instance.RequestCount);
	}

	void SetNumGifts(int numGifts)
    {
        // Example: 2 gifts and 1 request show the full icon with "3". A zero total shows the empty
        // icon and leaves the old count text unchanged.
        bool giftsPresent = numGifts > 0;

        InboxEmpty.SetActive(!giftsPresent);
        InboxFull.SetActive(giftsPresent);

        if (giftsPresent)
        {
            if (GiftCountText != null)
            {
                GiftCountText.text = numGifts.ToString();
            }
        }
    }
}

/*
 * Displays a quest reward in an overlay dialog as a sprite and an amount.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestCompleteRewardView : OverlayUIDialog
{
    public Image RewardImage;
    public TextMeshProUGUI RewardText;

    public void Init(Sprite reward, int amount)
    {
	    RewardImage.sprite = reward;
	    // For example, an amount of 5 is shown as "+5".
	    RewardText.text = string.Format("+{0}", amount);
    }
}

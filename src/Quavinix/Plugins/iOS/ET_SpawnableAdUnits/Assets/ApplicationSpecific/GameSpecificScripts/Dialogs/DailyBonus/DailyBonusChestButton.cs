/*
 * Holds the chest button's UI references and plays its animations.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyBonusChestButton : MonoBehaviour
{

    [HideInInspector]
    public int chestIndex = -1;
    public RectTransform rectTransform;
    public Button button;

    public Image rewardIcon;
    public TextMeshProUGUI rewardQuantity;

    public Animator buttonAnimator;

    public void FireAnimTrigger(string triggerName)
    {
        if (buttonAnimator != null)
        {
            // The parameter is set as a bool and stays true after this call, so it works like a
            // latched flag.
            buttonAnimator.SetBool(triggerName, true);
        }
    }

}

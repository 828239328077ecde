/*
 * Shows one goal on the lose screen: its sprite, plus either the remaining count or a checkmark
 * when nothing remains.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoseGoalView : MonoBehaviour
{
	public Image GemImage;
	public TextMeshProUGUI Remaining;
	public Image checkmark;

	public void Initialize(Quavinix.MatchThreeGame.GoalModel goal, int remaining)
	{
		var goalNumCompleted = goal.Amount - remaining;
		Remaining.text = remaining.ToString();
		// Equivalent to remaining > 0. For example, an amount of 10 with 3 remaining gives 7
		// completed, so the count shows; 0 remaining shows the checkmark.
		if (goalNumCompleted < goal.Amount)
		{
			Remaining.gameObject.SetActive(true);
			checkmark.gameObject.SetActive(false);
		}
		else
		{
			Remaining.gameObject.SetActive(false);
			checkmark.gameObject.SetActive(true);
		}

		GemImage.sprite = CommonDialogUtils.GetMatch3GoalSprite(goal.Type, goal.Name);
	}
}

/*
 * Fills one goal slot on the level entry dialog, using the goal's amount as its text and a sprite
 * chosen from the goal's type and name.
 */
using Quavinix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavinix.MatchThreeGame;

public class LevelEntryGoalView : MonoBehaviour
{
    public Image _goalImage;
    public TextMeshProUGUI _goalText;

    #region Public

    public void Initialize(GoalModel goalModel)
    {
        GemModel gemSpriteDefinition = GlobalGameDataManager.M3GlobalData.FindGem(goalModel.Name);
        _goalText.text = goalModel.Amount.ToString();
        _goalImage.sprite = CommonDialogUtils.GetMatch3GoalSprite(goalModel.Type, goalModel.Name);
    }

    #endregion
}

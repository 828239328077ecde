/*
 * One board button in the replay list. Initialize shows the board's number and picks one of three
 * animator states: completed with its earned stars, the player's current board, or locked. OnClick
 * opens the level entry dialog only in the first two states.
 */
using Quavinix;
using Quavinix.MatchThreeGame;
using TMPro;
using UnityEngine;

public class ReplayLevelChunk : MonoBehaviour
{
	public TextMeshProUGUI LevelNumber;

	public Animator StateAnimator;
	public string CompletedTrigger;
	public string ActiveTrigger;
	public string LockedTrigger;

	bool _canPlay = false;

	public GameObject[] Stars = new GameObject[3];

	int _levelIndex = -1;

	public void Initialize(string levelGuid)
    {
		_levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(levelGuid);

		// FindBoardIndex is zero-based, so index 0 is displayed as 1.
		LevelNumber.text = (_levelIndex + 1).ToString();

		HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

		if (playerModel.CompletedBoards.ContainsKey(levelGuid))
        {
			BoardCompleteModel complete = playerModel.CompletedBoards[levelGuid];

			// Stars are only switched on here. The stored star count must not exceed Stars.Length.
			for (int i = 0; i < complete.Stars; ++i)
            {
				Stars[i].SetActive(true);
            }

			StateAnimator.SetTrigger(CompletedTrigger);

			_canPlay = true;
        }
		else
        {
			// The current board is checked only after the completed lookup, so a board that is
			// both completed and current shows as completed.
			if (levelGuid == playerModel.CurrentActiveBoardGUID)
            {
				StateAnimator.SetTrigger(ActiveTrigger);

				_canPlay = true;
			}
			else
            {
				StateAnimator.SetTrigger(LockedTrigger);

				_canPlay = false;
			}
		}
	}

	public void OnClick()
    {
		if (_canPlay)
        {
			GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
			UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", _levelIndex, LevelEntryDialogView.Context.Meta, null);
		}
	}
}

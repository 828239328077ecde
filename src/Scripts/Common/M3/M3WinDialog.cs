/*
 * Shows the win screen. Construct compares the final score with the bronze, silver and gold
 * thresholds, shows the coin prize and level number, then starts a timed chain that fills the
 * stars one after another. Replay closes the dialog, reopens level entry for the same level and
 * ends the game. Next ends the game and fires the exit event. Guard flags, reset on each showing,
 * let each button act once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GlobalGameDataManager;

namespace Quavinix.MatchThreeGame
{
	public class M3WinDialog : OverlayUIDialog
	{
		public AudioClip winLevelAudio;
		public AudioClip[] audioForStar;
		public TextMeshProUGUI PlayerScore;
		public TextMeshProUGUI PrizeAmount;
		public TextMeshProUGUI CrystalAmount;
		public TextMeshProUGUI LevelNumber;

		public GameObject PrizeContainer;
		public GameObject ExplanationText;
		public M3WinStar Star1;
		public M3WinStar Star2;
		public M3WinStar Star3;

		public float StartStarFillDelay;

		public Animator BackgroundAnimator;
		public string BackgroundStarsTrigger;
		public string BackgroundOutroTrigger;

		private M3WinStar[] _stars;

		private int _starsToFill;
		private int _starsEarned;

		private int _currentStar;

		private int _levelIndex = -1;

		private bool _replay;

		private bool hasHandledNextPress;
		private bool hasHandledReplayPress;

		public override void Construct(params object[] data)
		{
			_stars = new M3WinStar[]
			{
				Star1,
				Star2,
				Star3,
			};

			// data[0] must be the match state and data[1] the HUD state.
			Match3State match3State = data[0] as Match3State;
			HudState hudState = data[1] as HudState;

			foreach (var star in _stars)
			{
				star.Init();
			}

			int completedScore = hudState.Score.Value;
			// Stays 0 when the board has never been completed before.
			int prevScore = 0;
			HugoPlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
			if (playerDataManager != null && playerDataManager.GetPlayerModel().CompletedBoards.ContainsKey(hudState.Model.GUID))
			{
				prevScore = playerDataManager.GetPlayerModel().CompletedBoards[hudState.Model.GUID].Score;
			}

			int[] starRequirements = new[]
			{
				hudState.Model.BronzeScore, 
				hudState.Model.SilverScore,
				hudState.Model.GoldScore
			};

			PlayerScore.text = completedScore.ToString();

			int coins = match3State.CoinsFromStars + hudState.FinaleCoins.Value;
			if (PrizeContainer != null)
			{
				PrizeContainer.SetActive(coins > 0);
			}

			if (PrizeAmount != null)
			{
				PrizeAmount.text = coins.ToString();
			}

			if (ExplanationText != null && coins == 0)
			{
				ExplanationText.SetActive(true);
			}

			if (CrystalAmount != null)
			{
				CrystalAmount.text = "1";
			}

			_starsToFill = 3;
			_starsEarned = 3;
			float lastStarRequirement = 0;
			// Stars below the first missed threshold count as earned and keep their full target.
			// The missed star fills to the score's share of its own band. For example, with
			// thresholds 1000/2000/3000 and a score of 1500, star 0 is earned and star 1 targets
			// (1500-1000)/(2000-1000) = 0.5, so two stars fill and one is earned.
			for (var i = 0; i < 3; ++i)
			{
				if (completedScore < starRequirements[i])
				{
					_starsToFill = i + 1;
					_starsEarned = i;
					_stars[i].SetScorePercent(((float)completedScore - lastStarRequirement) / ((float)starRequirements[i] - lastStarRequirement));
					// A previous score below this band gives a negative value, which
					// Image.fillAmount clamps to 0.
					_stars[i].SetPrevScorePercent(((float) prevScore - lastStarRequirement) / ((float) starRequirements[i] - lastStarRequirement));
					break;
				}
				else
				{
					_stars[i].SetPrevScorePercent(1);
					lastStarRequirement = starRequirements[i];
				}
			}

			AudioController.Instance.PlayOneShotOnGlobalAudio(winLevelAudio, false);

			_currentStar = 0;
			Updater.ExecuteDelayed(StartFillStar, StartStarFillDelay);

			_levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(hudState.Model.GUID);
			// Shown one-based, so board index 0 reads as level 1.
			LevelNumber.text = (_levelIndex + 1).ToString();

			UIDialogManager.ShowDialog("M3FinaleHugo", true, _starsEarned);
		}

		protected override void InternalShowDialog()
		{
			// Resetting here lets each showing of the dialog accept one Next press and one Replay
			// press.
			hasHandledNextPress = hasHandledReplayPress = false;
			if (BackgroundAnimator != null)
			{
				BackgroundAnimator.SetInteger(BackgroundStarsTrigger, _starsEarned);
			}
		}

		protected override void InternalCloseDialog()
		{
		}

		/// <summary>
		/// Each call starts filling the current star and plays its sound if one is set. It then
		/// schedules itself after that star's NextStarDelay until _starsToFill stars have started.
		/// Later stars stay at the zero fill set by Init.
		/// </summary>
		public void StartFillStar()
		{
			if (_currentStar > -1 && _currentStar < _stars.Length)
			{
				var currentStar = _stars[_currentStar];
				currentStar.StartFill();

				if(_currentStar < audioForStar.Length)
				{
					AudioController.Instance.PlayOneShotOnGlobalAudio(audioForStar[_currentStar], false);
				}


				_currentStar++;
				if (_currentStar < _starsToFill)
				{
					Updater.ExecuteDelayed(StartFillStar, currentStar.NextStarDelay);
				}
			}
		}

		public void OnReplayPressed()
		{
			// With no known level there is nothing to replay, so the press is handled as Next.
			if (_levelIndex == -1)
			{
				OnNextPressed();
			}
			else if (!hasHandledReplayPress)
			{
				hasHandledReplayPress = true;
				_replay = true;
				foreach (var star in _stars)
				{
					star.StopUpdater();
				}

				TriggerBackgroundOutro();

				UIDialogManager.CloseDialog(DialogKey);

				// DialogClosed unsubscribes itself when it runs. Because _replay is set, it fires
				// no exit event, and the level entry dialog takes over instead.
				OnDialogClosed += DialogClosed;

				UIDialogManager.ShowDialog("LevelEntryDialog", _levelIndex, LevelEntryDialogView.Context.Match3);

				Match3Player.Instance.OnGameOver();
			}
		}

		public void OnNextPressed()
		{
			if (!hasHandledNextPress)
			{
				hasHandledNextPress = true;
				_replay = false;
				// Stopping the per-frame fills first keeps star updates from running after the
				// dialog leaves.
				foreach (var star in _stars)
				{
					star.StopUpdater();
				}

				TriggerBackgroundOutro();

				Match3Player.Instance.OnGameOver();

				if (!_replay)
				{
					Match3Player.FireOnExitEvent();
				}
			}
		}

		private void DialogClosed()
		{
			OnDialogClosed -= DialogClosed;
			if (!_replay)
			{
				Match3Player.FireOnExitEvent();
			}
		}

		private void TriggerBackgroundOutro()
		{
			if (BackgroundAnimator != null)
			{
				BackgroundAnimator.SetTrigger(BackgroundOutroTrigger);
			}
		}
	}
}

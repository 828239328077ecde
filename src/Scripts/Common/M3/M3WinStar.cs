/*
 * Animates one win star's progress image. Init empties it, and the dialog sets a target fraction
 * and a previous-score fraction. StartFill then runs Fill every frame until the target is reached,
 * and a full star fires its fillComplete trigger. StopUpdater cancels a fill early.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavinix.MatchThreeGame
{
	public class M3WinStar : MonoBehaviour
	{
		public Image ProgressImage;
		public Image PreviousProgressImage;

		public Animator Animator;

		public float FillTime;
		public AnimationCurve FillCurve;
		public float NextStarDelay;

		/// <summary>
		/// Defaults to 1, so an earned star that never receives SetScorePercent fills completely.
		/// </summary>
		private float _fillPercent = 1;
		private float _currentFillTime;

		private UpdateableAction _updateAction;

		public void Init()
		{
			ProgressImage.fillAmount = 0;
		}

		public void StopUpdater()
		{
			if (_updateAction != null)
			{
				Updater.RemoveAction(_updateAction);
				_updateAction = null;
			}
		}

		public void SetScorePercent(float scorePercent)
		{
			_fillPercent = scorePercent;
		}

		public void SetPrevScorePercent(float scorePercent)
		{
			if (PreviousProgressImage != null)
			{
				PreviousProgressImage.fillAmount = scorePercent;
			}
		}

		public void StartFill()
		{
			// Prevents a second per-frame fill from being registered for the same star.
			if (_updateAction == null)
			{
				_updateAction = Updater.ExecuteUntilRemoved(Fill);
			}
		}

		public void Fill()
		{
			if (ProgressImage.fillAmount < _fillPercent)
			{
				_currentFillTime += Time.deltaTime;
				if (ProgressImage != null)
				{
					// The curve maps elapsed time over FillTime to a fill amount; for example, 0.5
					// s into a 1 s FillTime evaluates the curve at 0.5. The fill stops on the
					// first frame after the result reaches the target.
					ProgressImage.fillAmount = FillCurve.Evaluate(_currentFillTime / FillTime);
				}
			}
			else
			{
				if (_fillPercent >= 1f && Animator != null)
				{
					Animator.SetTrigger("fillComplete");
				}

				if (_updateAction != null)
				{
					Updater.RemoveAction(_updateAction);
					_updateAction = null;
				}
			}
		}
	}
}

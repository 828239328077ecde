/*
 * Shows a banner that closes itself after TimeOnScreen through the Updater, and raises the static
 * FinishedEvent each time it closes.
 */
using UnityEngine;

namespace Quavinix
{
	public class M3OutroBanner : OverlayUIDialog
	{
		public static event System.Action FinishedEvent;

		public float TimeOnScreen = 0.5f;


		public override void Construct()
		{
		}

		protected override void InternalShowDialog()
		{
			Updater.ExecuteDelayed(Dismiss, TimeOnScreen);
		}

		protected override void InternalCloseDialog()
		{
			if (FinishedEvent != null)
			{
				FinishedEvent.Invoke();
			}
		}

		protected void Dismiss()
		{
			UIDialogManager.CloseDialog("M3OutroBanner");
		}
	}
}

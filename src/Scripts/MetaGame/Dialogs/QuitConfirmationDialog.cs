/*
 * Asks the player to confirm quitting. Construct stores the Action passed as data[0], and only the
 * confirm button runs it before closing. The other two buttons just close. Listeners added on show
 * are removed on close, and the stored action is cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuitConfirmationDialog : OverlayUIDialog
{
	public Button ConfirmButton;
	public Button QuitButton;

	public Button CloseButton;

	private Action _confirmQuit;

	public override void Construct(params object[] data)
	{
		// If data[0] is not an Action, _confirmQuit is null and confirming only closes the dialog.
		_confirmQuit = data[0] as Action;
    }

	protected override void InternalShowDialog()
	{
		if (ConfirmButton)
		{
			ConfirmButton.onClick.AddListener(OnQuitPressed);
		}

		if (QuitButton)
		{
			QuitButton.onClick.AddListener(OnCloseDialog);
		}

		if (CloseButton)
		{
			CloseButton.onClick.AddListener(OnCloseDialog);
		}
	}

	protected override void InternalCloseDialog()
	{
		if (_confirmQuit != null)
		{
			_confirmQuit = null;
		}

		if (ConfirmButton)
		{
			ConfirmButton.onClick.RemoveListener(OnQuitPressed);
		}

		if (QuitButton)
		{
			QuitButton.onClick.RemoveListener(OnCloseDialog);
		}

		if (CloseButton)
		{
			CloseButton.onClick.RemoveListener(OnCloseDialog);
		}
	}

	private void OnCloseDialog()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog(DialogKey);
	}

	private void OnQuitPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		// The action is invoked before CloseDialog; InternalCloseDialog sets _confirmQuit to null.
		_confirmQuit?.Invoke();
		UIDialogManager.CloseDialog(DialogKey);
	}
}

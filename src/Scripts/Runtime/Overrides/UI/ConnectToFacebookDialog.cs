/*
 * Handles the two buttons of a dialog that offers a Facebook connection. Close plays a sound and
 * closes the dialog by its DialogKey. Connect plays a sound and starts a login through
 * FacebookManager. The login callback then closes this dialog and opens "InboxDialog".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Quavinix;

// ******************************************************************************
// * ConnectToFacebookDialog -
// ******************************************************************************
public class ConnectToFacebookDialog : OverlayUIDialog
{
	// ******************************************************************************
	// * OnClosePressed
	// ******************************************************************************
	public void OnClosePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

		UIDialogManager.CloseDialog( DialogKey );
	}

	// ******************************************************************************
	// * OnFBConnectPressed
	// ******************************************************************************
	public void OnFBConnectPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

		// If no FacebookManager instance exists, nothing else happens and the dialog stays open.
		if( BaseManager<FacebookManager>.Instance != null )
		{
			BaseManager<FacebookManager>.Instance.LogIn( OnFacebookLogin );
		}
	}

	// ******************************************************************************
	// * OnFacebookLogin
	// ******************************************************************************
	void OnFacebookLogin( bool loggedIn )
	{
		// Runs for either value of loggedIn, so the inbox dialog opens whatever the login result.
		UIDialogManager.CloseDialog( DialogKey );

		UIDialogManager.ShowDialog( "InboxDialog" );
	}
}

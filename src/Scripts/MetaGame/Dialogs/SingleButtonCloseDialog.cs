/*
 * A generic dialog with one close button. Construct hooks up the button. Pressing it plays the
 * close sound, logs UIDialogManager's instance count, and closes the dialog named by the public
 * dialogKey field.
 */
using Quavinix;
using UnityEngine;
using UnityEngine.UI;
using static UIDialogManager;
using Object = System.Object;

public class SingleButtonCloseDialog : OverlayUIDialog
{
    public string dialogKey;
    public Button closeButton;
    public override void Construct()
    {
		if (closeButton)
		{
			closeButton.onClick.AddListener(OnClosePressed);
		}
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        
        int num = BaseManager<UIDialogManager>.numInstances;
        Debug.Log(num);
        
        // Closes by the dialogKey field, not the base DialogKey, so the field must hold the key
        // this dialog was shown under.
        UIDialogManager.CloseDialog(dialogKey);
    }
}

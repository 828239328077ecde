using Quavinix;

/// <summary>
/// Support Email Dialog
/// </summary>
public class SupportEmailDialog : OverlayUIDialog
{
    #region Button References

    // Button action called from the close button
    public void OnClosePressed()
    {
        // Close and OK both only close this dialog by its own key.
        UIDialogManager.CloseDialog(DialogKey);
    }

    // Button action called from the ok button
    public void OnOkPressed()
    {
        UIDialogManager.CloseDialog(DialogKey);
    }

    #endregion
}

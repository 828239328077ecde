/*
 * Presents the player settings and reacts to their toggles. On construction it finds every
 * SettingsButton child, calls Init on each and then fires its InitEvent with the button's
 * GameObject, the same argument the Init*Button methods here take. It also fills the user ID,
 * Facebook ID and version labels that are assigned. Each toggle handler flips the setting through
 * PlayerDataManager and reads the stored value back to redraw the button. It then applies the
 * audio volume or push registration and logs an analytics settings event. Facebook login finishes
 * asynchronously, so the pressed button is kept in a field for the login callback.
 */
using Quavinix;
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Settings Dialog class
/// </summary>
public class SettingsDialog : OverlayUIDialog
{
    /// <summary>
    /// Filled by GetComponentsInChildren in Construct, so it holds only the SettingsButton
    /// components present under this dialog at that moment.
    /// </summary>
    private SettingsButton[] _buttons;

    public TextMeshProUGUI userId;
    public TextMeshProUGUI fbId;
    public TextMeshProUGUI appVersion;

    private const string SEQUENCE_STAT_NAME = "sequence_toggle";
    /// <summary>
    /// Setting keys given to HugoAnalyticsHelper.LogSettingsEvent by the music, SFX and
    /// notification handlers, each paired with VALUE_ON or VALUE_OFF according to the state read
    /// back after toggling.
    /// </summary>
    private const string MUSIC_STAT_NAME = "music_toggle";
    private const string SFX_STAT_NAME = "sfx_toggle";
    private const string NOTIF_STAT_NAME = "notifications_toggle";

    private const string VALUE_ON = "on";
    private const string VALUE_OFF = "off";

    /// <summary>
    /// Construct
    /// </summary>
    public override void Construct()
    {
        // Get all childrens buttons
        _buttons = GetComponentsInChildren<SettingsButton>();
        // Init is called before InitEvent fires, so anything the event handler sets on the button
        // lands after the button's own setup.
        foreach (var button in _buttons)
        {
            button.Init();
            button.InitEvent.Invoke(button.gameObject);
        }
        
        // Each label is optional: an unassigned field skips its lookup entirely, so a prefab
        // without that text needs no player data.
        if(userId != null)
        {
            string userIDStr = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerID;

            userId.text = string.Format("User ID: {0}", userIDStr);
        }

        if (fbId != null)
        {
            string fbIDStr = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().FacebookID;
            fbId.text = string.Format("Facebook ID: {0}", fbIDStr);
        }

        if(appVersion != null)
        {
            // These default to 0, so the label reads "Version: 0.0.0" when no DataManager instance
            // exists. The numbers themselves come from static DataManager members, gated on the
            // instance.
            int major = 0;
            int minor = 0;
            int patch = 0;

            if(BaseManager<DataManager>.Instance != null)
            {
                major = DataManager.CodeMajorVersion;
                minor = DataManager.CodeMinorVersion;
                patch = DataManager.CodeBuildNumber;
            }

            appVersion.text = string.Format("Version: {0}.{1}.{2}", major, minor, patch);
        }
    }

    #region Buttons

    // ======= BUTTON INITIALIZATIONS =======

    public void InitFacebookConnectButton(GameObject button)
    {
        // The connect button is always hidden. The single Facebook button below shows the login
        // state instead.
        button.SetActive(false);
    }

    public void InitFacebookButton(GameObject button)
    {
        button.SetActive(true);

        // Without a FacebookManager the button shows the disabled state, the same as logged out.
        var enabled = false;
        var facebookManager = BaseManager<FacebookManager>.Instance;

        if (facebookManager != null)
        {
            enabled = facebookManager.IsLoggedIn;
        }

        button.GetComponent<SettingsButton>().SetButtonText("CONNECTED", "DISCONNECTED");
        button.GetComponent<SettingsButton>().SetEnabled(enabled);
    }

    public void InitNotificationsButton(GameObject button)
    {
        button.GetComponent<SettingsButton>().SetButtonText("NOTIFICATIONS ON", "NOTIFICATIONS OFF");
        button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().NotifsEnabled);
    }

    public void InitCinematicButton(GameObject button)
    {
        // The cinematic button's GameObject is deactivated on every open, so it never shows in
        // this dialog.
        button.GetComponent<SettingsButton>().gameObject.SetActive(false);
    }

    public void InitMusicButton(GameObject button)
    {
        button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled);
    }

    public void InitSFXButton(GameObject button)
    {
        button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled);
    }

    // ======= BUTTON ACTIONS =======

    public void OnCloseButtonPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog("SettingsDialog");
    }

    public void OnFacebookConnectPressed(GameObject button)
    {

    }

    /// <summary>
    /// Kept so OnFacebookLogin, which runs after LogIn completes, knows which button to update.
    /// </summary>
    private SettingsButton _faceBookButton;

    public void OnFacebookButtonPressed(GameObject button)
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // The confirmation sound plays before this check, so it is heard even when no
        // FacebookManager exists and nothing else happens.
        if (BaseManager<FacebookManager>.Instance == null)
        {
            return;
        }

        _faceBookButton = button.GetComponent<SettingsButton>();

        if(BaseManager<FacebookManager>.Instance.IsLoggedIn)
        {
            // Logout updates the button immediately. Login only changes it in OnFacebookLogin,
            // once the result is known.
            BaseManager<FacebookManager>.Instance.LogOut();
            _faceBookButton.SetEnabled(false);
        }
        else
        {
            // Login is attempted only while online; offline, the no-internet dialog opens and the
            // button keeps its state.
            if (NetworkManager.InternetConnected.Value)
            {
                BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLogin);
            }
            else
            {
                UIDialogManager.ShowDialog("NoInternetDialog");
            }
        }
    }

    private void OnFacebookLogin(bool loggedIn)
    {
        // The Unity object check is false if the button was never set or has been destroyed, for
        // example when the dialog closed before login finished.
        if(_faceBookButton)
        {
            _faceBookButton.SetEnabled(loggedIn);
        }
    }

    public void OnNotifButtonPressed(GameObject button)
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // The model, not the button, is the source of truth: the value is toggled there first and
        // then read back for the button, the analytics event and the push handling.
        BaseManager<PlayerDataManager>.Instance.ToggleNotifsEnabled();

        var enabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().NotifsEnabled;

        button.GetComponent<SettingsButton>().SetEnabled(enabled);

        // Assumes the PlayerDataManager instance is a HugoPlayerDataManager. Otherwise `as` yields
        // null and GetPlayerModel throws a NullReferenceException.
        HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        HugoAnalyticsHelper.LogSettingsEvent(playerModel, NOTIF_STAT_NAME, enabled ? VALUE_ON : VALUE_OFF);

        if (enabled)
        {
            // Register for use notifications
            IPushNotificationBridge pushBridge = QuavinixApp.Instance.localPushNotificationProvider;
            // Registration comes before scheduling, and the startup notifications come from the
            // list in GlobalGameDataManager.GlobalCommonData.
            pushBridge.RegisterForNotifications();
            PushNotificationScheduler.ScheduleStartupNotifications(playerModel, pushBridge, GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);
        }
        else
        {
            IPushNotificationBridge pushBridge = QuavinixApp.Instance.localPushNotificationProvider;
            // Turning notifications off cancels every scheduled local notification through the
            // same provider.
            pushBridge.CancelAllNotifications();
        }
    }

    public void OnRateButtonPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // Only the offline case does anything more: it opens the no-internet dialog. Online, the
        // method returns after the sound.
        if (NetworkManager.InternetConnected.Value)
        {
            return;
        }
        else
        {
            UIDialogManager.ShowDialog("NoInternetDialog");
        }
    }

    public void OnSupportButtonPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("SupportEmailDialog");
    }

    public void OnChangeNamePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        Debug.Log("ON CHANGE NAME PRESSED");

        // The dialog data is a one-element array holding true, handed to PlayerNameDialog through
        // ShowDialog.
        object[] data = new object[1];
        data[0] = true;
        UIDialogManager.ShowDialog("PlayerNameDialog", data);
    }

    public void OnMusicButtonPressed(GameObject button)
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        BaseManager<PlayerDataManager>.Instance.ToggleMusicEnabled();
        bool enabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled;

        button.GetComponent<SettingsButton>().SetEnabled(enabled);

        // The "Music" category is set to full volume (1) or silent (0) to match the stored flag.
        AudioController.SetCategoryVolume("Music", enabled ? 1.0f : 0.0f); //NOTE: In MetaGame, play it safe and set individual category volumes.

        HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        HugoAnalyticsHelper.LogSettingsEvent(playerModel, MUSIC_STAT_NAME, enabled ? VALUE_ON : VALUE_OFF);
    }

    public void OnSFXButtonPressed(GameObject button)
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        BaseManager<PlayerDataManager>.Instance.ToggleSFXEnabled();
        bool enabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled;

        button.GetComponent<SettingsButton>().SetEnabled(enabled);

        // The "SFX" category is set to 1 or 0 after the toggle. The confirmation sound above has
        // already played at the previous setting.
        AudioController.SetCategoryVolume("SFX", enabled ? 1.0f : 0.0f); //NOTE: In MetaGame, play it safe and set individual category volumes.

        HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        HugoAnalyticsHelper.LogSettingsEvent(playerModel, SFX_STAT_NAME, enabled ? VALUE_ON : VALUE_OFF);
    }
    #endregion
}

/*
 * Lets the player type a name, capped at MaxNameLength characters while typing, and saves it to
 * the player model on confirm. Construct seeds the input box from the stored name, or "Player"
 * when there is no player data manager. It also reads from data[0] whether this is a rename, which
 * is passed to the analytics event.
 */
using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameDialog : OverlayUIDialog
{
	public Button CloseButton;
	public Button OkayButton;
	public TMP_InputField InputBox;

	bool _isChangingName;
	public int MaxNameLength = 25;
	private string _playerName = string.Empty;

	public override void Construct(params object[] data)
	{
		_playerName = BaseManager<PlayerDataManager>.Instance != null
			? ((BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel().PlayerName)
			: "Player";
		InputBox.text = _playerName;
		// Runs the same truncation as typing, so a stored name longer than MaxNameLength is cut
		// before it is displayed.
		OnTextValueChanged(_playerName);
		// data must hold at least one element. Convert.ToBoolean accepts a bool or a string such
		// as "true".
		_isChangingName = Convert.ToBoolean(data[0]);
	}

	protected override void InternalShowDialog()
    {
	    CloseButton.onClick.AddListener(OnCloseButtonPressed);
		OkayButton.onClick.AddListener(OnOkayButtonPressed);
		// The lambda cannot be removed by reference, which is why InternalCloseDialog clears the
		// event with RemoveAllListeners.
		InputBox.onValueChanged.AddListener((string arg) => OnTextValueChanged(InputBox.text));
	}

	protected override void InternalCloseDialog()
	{
		CloseButton.onClick.RemoveListener(OnCloseButtonPressed);
		OkayButton.onClick.RemoveListener(OnOkayButtonPressed);
		InputBox.onValueChanged.RemoveAllListeners();
		// Brings back a close button hidden by HideCloseButton, so the next showing starts with it
		// visible.
		CloseButton.gameObject.SetActive(true);
	}

	public void HideCloseButton()
    {
	    CloseButton.gameObject.SetActive(false);
    }

	public void OnCloseButtonPressed()
    {
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog("PlayerNameDialog");
	}

	public void OnOkayButtonPressed()
    {
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
	    
		// An empty name does nothing: nothing is saved and the dialog stays open.
		if (_playerName != string.Empty)
		{
			HugoPlayerDataManager hugoPlayerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
			if (hugoPlayerDataManager != null)
			{
				hugoPlayerDataManager.GetPlayerModel().SavePlayerName(_playerName);
				// The name is written to the model first and then persisted by SaveData. The
				// analytics event afterwards logs the updated model.
				BaseManager<PlayerDataManager>.Instance.SaveData(true);

				HugoAnalyticsHelper.LogNameEntryEvent(hugoPlayerDataManager.GetPlayerModel(), _isChangingName);
			}
			else
			{
				Debug.Log("NO GLOBAL GAME DATA MANAGER FOUND TO CHANGE PLAYER NAME TO "  + _playerName);
			}
			UIDialogManager.CloseDialog("PlayerNameDialog");
		}
	}

	public void OnTextValueChanged(string text)
	{
		// Writing the cut text back keeps the box and _playerName equal. For example, with
		// MaxNameLength 25, a 30-character paste keeps its first 25 characters.
		_playerName = Truncate(text, MaxNameLength);
		InputBox.text = _playerName;
	}

	public string Truncate(string value, int maxLength)
	{
		// Null or empty text is returned unchanged, so _playerName can become empty;
		// OnOkayButtonPressed then refuses to save.
		if (string.IsNullOrEmpty(value)) return value;
		return value.Length <= maxLength ? value : value.Substring(0, maxLength);
	}
}

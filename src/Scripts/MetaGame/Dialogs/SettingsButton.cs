/*
 * A settings button with an enabled and a disabled look. Init caches the button's normal and
 * pressed sprites, and SetButtonText stores the two labels. SetEnabled switches the text, the
 * sprite for toggles, and the optional enabled and disabled images. Init must run before
 * SetEnabled on a toggle, or the Image sprite is set to null.
 */
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable] public class SettingsButtonEvent : UnityEvent<GameObject> { }

[RequireComponent(typeof(Button))]
[System.Serializable]
public class SettingsButton : DisposableBehaviour
{
	public Button Button;
	public TextMeshProUGUI Text;
	public Image EnabledImg;
	public Image DisabledImg;
	public bool IsToggle;
	public SettingsButtonEvent InitEvent = new SettingsButtonEvent();

	private Sprite _button;
	private Sprite _buttonPressed;

	private string _EnabledText = string.Empty;
	private string _DisabledText = string.Empty;

	public void Init()
	{
		// Sprites are captured only once. Re-reading after SetEnabled has swapped the Image sprite
		// would cache the pressed sprite as the normal one.
		if (!_button)
		{
			_button = Button.gameObject.GetComponent<Image>().sprite;
		}
		if (!_buttonPressed)
		{
			_buttonPressed = Button.spriteState.pressedSprite;
		}
	}

	public void SetButtonText(string enabledText, string disabledText)
	{
		_EnabledText = enabledText;
		_DisabledText = disabledText;
	}

	//Set visual representation
	public void SetEnabled(bool enabled)
	{
		if (Text)
        {
			Text.SetText(enabled ? _EnabledText : _DisabledText);
        }

		if (IsToggle)
		{
			// Only toggles swap sprites; while disabled, a toggle shows the cached pressed sprite.
			Button.gameObject.GetComponent<Image>().sprite = enabled ? _button : _buttonPressed;
		}

		if (DisabledImg != null)
			DisabledImg.gameObject.SetActive(!enabled);

		if (EnabledImg != null)
			EnabledImg.gameObject.SetActive(enabled);
	}

	protected override void CustomDispose()
	{
	}
}

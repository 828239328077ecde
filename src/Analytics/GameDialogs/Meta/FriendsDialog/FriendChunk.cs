/*
 * One selectable friend row. Initialize binds a friend model, caches the Toggle on the same object
 * and fills in the name and picture; toggle changes are forwarded to the owning dialog's callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendChunk : MonoBehaviour
{
    public Image ProfilePicture;
    public TextMeshProUGUI FriendName;

	[HideInInspector]
	public Action OnToggleCallback;
	[HideInInspector]
	public FriendModel Friend;

	Toggle _checkMark;

	//callbacks
	public void Initialize(FriendModel friend, Action toggleCallback)
	{
		Friend = friend;
		// Cached here, so GetToggle and SetToggle need Initialize to have run first.
		_checkMark = GetComponent<Toggle>();
		OnToggleCallback = toggleCallback;
		
		FriendName.text = Friend.Name;
		// Without a sprite, the prefab's picture stays.
		if (Friend.ProfileSprite != null)
		{
			ProfilePicture.sprite = Friend.ProfileSprite;
		}
	}

	public bool GetToggle()
	{
		return _checkMark.isOn;
	}
	
	public void SetToggle(bool value)
	{
		_checkMark.isOn = value;
	}
	
	//inspector
	public void OnToggle(bool value)
	{
		// The new value is not passed on; the callback reads the state through GetToggle.
		if (OnToggleCallback != null)
		{
			OnToggleCallback();
		}
	}
}

/*
 * Labels a pair of buttons and reports the given name to a caller-supplied show or hide callback
 * when either is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuDialog : MonoBehaviour
{
//UI Elements
public Button ShowButton;
public Button HideButton;
public Text Label;

/// <summary>
/// Listeners are added, not replaced, so calling Init again makes one click run each registered
/// callback.
/// </summary>
public void Init(string name, Action<string> onShow, Action<string> onHide)
{
    Label.text = name;
    ShowButton.onClick.AddListener(() => {
        onShow(name);
    });

    HideButton.onClick.AddListener(() => {
        onHide(name);
    });
}
}

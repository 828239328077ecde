/*
 * Base debug tab: ShowTab runs the ShowInternal hook before activating TabObject, HideTab only
 * deactivates it, and subclasses override the empty virtuals.
 */
using System;
using UnityEngine;

public class DebugMenuTab : MonoBehaviour
{
//Data
public string Name = string.Empty;
public int TabIndex = -1;

//UI Elements
public GameObject TabObject = null;

//Callbacks
public Action ToggleDebugMenu = null;

public void ShowTab()
{
    ShowInternal();
    TabObject.SetActive(true);
}

public void HideTab()
{
    TabObject.SetActive(false);
}

public virtual void Init()
{
}

protected virtual void ShowInternal()
{
}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDialogDebugTab : DebugMenuTab 
{
	public GameObject DialogList;
    public GameObject DialogPrefab;

    private List<GameObject> _dialogObjects = new List<GameObject>();

    protected override void ShowInternal()
    {
    }

    private void OnShowButtonClicked(string dialogName) 
    {
    	this.ToggleDebugMenu();
    }

    private void OnHideButtonClicked(string dialogName) 
    {
        UIDialogManager.CloseDialog(dialogName);
    }
}

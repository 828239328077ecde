/*
 * Debug menu tab listing every dialog model by key, each row with show and hide buttons that open
 * or close that dialog through UIDialogManager. Showing a dialog also toggles the debug menu.
 */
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
        // Rows from the previous show are destroyed and forgotten before the list is rebuilt, so
        // repeated shows do not duplicate entries.
        foreach (GameObject dialogObject in _dialogObjects)
        {
            Destroy(dialogObject);
        }
        _dialogObjects.Clear();

        foreach (UIDialogModel dialogModel in GlobalGameDataManager.GlobalCommonData.DialogModels)
        {
            GameObject dialogObject = Instantiate(DialogPrefab, DialogList.transform);
            dialogObject.name = dialogModel.Key;
            dialogObject.GetComponent<DebugMenuDialog>().Init(dialogModel.Key, OnShowButtonClicked, OnHideButtonClicked);
            _dialogObjects.Add(dialogObject);
        }
    }

    private void OnShowButtonClicked(string dialogName) 
    {
    	UIDialogManager.ShowDialog(dialogName);
    	this.ToggleDebugMenu();
    }

    private void OnHideButtonClicked(string dialogName) 
    {
        UIDialogManager.CloseDialog(dialogName);
    }
}

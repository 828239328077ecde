/*
 * Builds the canvas that dialogs are shown on for the chosen dialog type. It instantiates the
 * matching base prefab from the commondialogs bundle under the given parent; for 3D it also
 * creates a camera that becomes the canvas's world camera. Two containers under the base hold
 * active and inactive dialogs, and SetActive and SetInactive move a dialog between them by
 * reparenting. Objects already created are kept in fields and reused on later Initialize calls.
 */
using Quavinix;
using UnityEngine;

public class UIDialogCanvas : MonoBehaviour {

	private GameObject _baseUI;
	
	/// <summary>
	/// Referenece to the canvas base of the prefab for the 2D and 3D canvas
	/// </summary>
	public GameObject CanvasBase;

	private Camera cam;

    public GameObject ActiveDialogHolder { get; private set; }

    public GameObject InactiveDialogHolder { get; private set; }


    public void Initialize (Transform parent, UIDialogModel.DialogType dialogType)
    {
		// Each branch creates its base only when none exists, so a later call with another type
		// keeps the first base and only renames it.
		if (dialogType == UIDialogModel.DialogType._2D)
		{
			{
				if (_baseUI == null) 
				{
					_baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "2D_UI"), parent);
				}
				_baseUI.name = "2D_UI_Base";

				Canvas _2DUI = _baseUI.GetComponent<Canvas>();
				CanvasBase = _2DUI.gameObject;	
			}
		}
		else if (dialogType == UIDialogModel.DialogType._2D_Overlay)				 
		{
			if (_baseUI == null)
			{
				_baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "2D_Overlay_UI"), parent);
			}
			_baseUI.name = "2D_Overlay_UI_Base";
			Canvas _2DUI = _baseUI.GetComponent<Canvas>();
			CanvasBase = _2DUI.gameObject;
		}
		else if(dialogType == UIDialogModel.DialogType._3D)
		{
			if (_baseUI == null) 
			{
				_baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "3D_UI"), parent);
			}
			
			_baseUI.name = "3D_UI_Base";

			if(cam == null)
			{
				cam = AssetManager.CreateInstanceFromPrefabWithComponent<Camera>("commondialogs", "Character_Camera", null);
			}
			// The camera is reparented to the current parent on every 3D call, even when it is
			// reused.
			cam.transform.SetParent(parent);
	 
			Canvas _3DUI = _baseUI.GetComponent<Canvas>();

			CanvasBase = _3DUI.gameObject;
			_3DUI.worldCamera = cam;
		}

        // The holders are created once, under whichever base exists at that moment.
        if (ActiveDialogHolder == null)
		{
			ActiveDialogHolder  = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "ActiveContainer"), _baseUI.transform);
		}

        if (InactiveDialogHolder == null)
		{
			InactiveDialogHolder   = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "InactiveContainer"), _baseUI.transform);
		}
	}

	public void SetActive(OverlayUIDialog dialog)
	{
        // Initialize must have run first, because the holders are null until then.
        dialog.transform.SetParent(ActiveDialogHolder.transform);
	}

	public void SetInactive(OverlayUIDialog dialog)
	{
        dialog.transform.SetParent(InactiveDialogHolder.transform);
	}
}

/*
 * Loads, shows and closes prefab dialogs on three canvases, one per DialogType, which Initialize
 * must create before any dialog is loaded or shown. Models are registered by key in
 * _dialogModelMappings, and the OverlayUIDialog component of each instantiated dialog is stored
 * per model in _loadedOverlayDialogs. ShowDialog loads a dialog if needed, activates it on its
 * canvas, constructs it with the given data and fires the Intro trigger. CloseDialog fires Outro
 * and hands the rest to the animation callback, or calls DialogOutroComplete directly, which
 * deactivates the dialog and drops one-off entries.
 */
using System;
using System.Collections.Generic;
using Quavinix;
using UnityEngine;

public class UIDialogManager : BaseManager<UIDialogManager>
{
	private UIDialogCanvas _2DCanvas;
	private UIDialogCanvas _2DOverlayCanvas;
	private UIDialogCanvas _3DCanvas;
	public Camera UICamera;

	/// <summary>
	/// Keyed by model reference, since UIDialogModel has no equality override, so two model objects
	/// with the same Key are separate entries; a value can be null when the prefab has no
	/// OverlayUIDialog.
	/// </summary>
	private Dictionary<UIDialogModel, OverlayUIDialog> _loadedOverlayDialogs = new Dictionary<UIDialogModel, OverlayUIDialog>();
	private Dictionary<string, UIDialogModel> _dialogModelMappings = new Dictionary<string, UIDialogModel>();

	public static void Initialize()
	{
		if (Instance != null)
		{
			if (Instance._2DCanvas == null)
			{
				// Each canvas is created only once, but its Initialize runs again on every call.
				Instance._2DCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("2D Dialog Canvas", Instance.transform);
			}
			Instance._2DCanvas.Initialize(Instance._2DCanvas.transform, UIDialogModel.DialogType._2D);

			if (Instance._2DOverlayCanvas == null)
			{
				Instance._2DOverlayCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("2D Overlay Dialog Canvas", Instance.transform);
			}
			Instance._2DOverlayCanvas.Initialize(Instance._2DOverlayCanvas.transform, UIDialogModel.DialogType._2D_Overlay);

			if (Instance._3DCanvas == null)
			{
				Instance._3DCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("3D Dialog Canvas", Instance.transform);
			}
			Instance._3DCanvas.Initialize(Instance._3DCanvas.transform, UIDialogModel.DialogType._3D);
		}
	}

	public GameObject GetCanvasBase(UIDialogModel.DialogType type)
	{
		switch (type)
		{
			case UIDialogModel.DialogType._2D:
				return _2DCanvas.CanvasBase;
			case UIDialogModel.DialogType._2D_Overlay:
				return _2DOverlayCanvas.CanvasBase;
			case UIDialogModel.DialogType._3D:
				return _3DCanvas.CanvasBase;
		}

		// Reached only for a DialogType value outside the three named members.
		return null;
	}

	public static void LoadBundlePreLoad(List<UIDialogModel> dialogs)
	{
		if (Instance == null)
		{
			return;
		}

		foreach (UIDialogModel dialog in dialogs)
		{
			// A later model with an already registered Key is not registered, but it is still
			// loaded below if it is required.
			if (!Instance._dialogModelMappings.ContainsKey(dialog.Key))
			{
				Instance._dialogModelMappings.Add(dialog.Key, dialog);
			}
			
			// Check if dialog is required -> instantiate and set Inactive Dialog Holder to GameObject. It is necessary because of Animator component reference issue.
			if (dialog.IsRequired())
			{
				Instance.LoadDialog(dialog);
			}
		}
	}

	public static void UnloadBundlePreLoad(List<UIDialogModel> dialogs)
	{
		if (Instance == null)
		{
			return;
		}

		foreach (UIDialogModel dialog in dialogs)
		{
			// Unloading also removes the key mapping, so ShowDialog by that key fails until the
			// model is registered again.
			Instance.UnloadDialog(dialog);
		}
	}

	protected override void CustomDispose()
	{
	}

	public void LoadDialog(string dialogKey)
	{
		// Logs and returns when the key was never registered or has been unloaded.
		UIDialogModel model = GetDialogModel(dialogKey);
		if (model == null)
		{
			Log.ShowFormat("UIDialogManager", "Trying to load dialog '{0}', but doesn't exist in any loaded data.", dialogKey);
			return;
		}
		LoadDialog(model);
	}

	public void LoadDialog(UIDialogModel dialog)
	{
		// An entry that is present but null, from a prefab without OverlayUIDialog or a destroyed
		// instance, lets the load run again and instantiate another copy.
		if (_loadedOverlayDialogs.ContainsKey(dialog) && _loadedOverlayDialogs[dialog] != null)
		{
			return;
		}

		GameObject obj = AssetManager.LoadAsset<GameObject>(dialog.AssetBundleId, dialog.AssetPath);

		GameObject inactiveDialog = null;
		if (dialog.Type == UIDialogModel.DialogType._2D)
		{
			inactiveDialog = Instantiate(obj, _2DCanvas.InactiveDialogHolder.transform);
		}
		else if (dialog.Type == UIDialogModel.DialogType._2D_Overlay)
		{
			inactiveDialog = Instantiate(obj, _2DOverlayCanvas.InactiveDialogHolder.transform);
		}
		else
		{
			inactiveDialog = Instantiate(obj, _3DCanvas.InactiveDialogHolder.transform);
		}
		OverlayUIDialog dialogComponent = inactiveDialog.GetComponent<OverlayUIDialog>();

		_loadedOverlayDialogs[dialog] = dialogComponent;

		if (_loadedOverlayDialogs[dialog] != null)
		{
			// Loaded dialogs wait inactive under their canvas's inactive holder until they are
			// shown.
			_loadedOverlayDialogs[dialog].gameObject.SetActive(false);
		}
	}

	public void UnloadDialog(UIDialogModel model)
	{
		if (model != null && _loadedOverlayDialogs.ContainsKey(model))
		{
			if (_loadedOverlayDialogs[model].gameObject != null)
			{
				Destroy(_loadedOverlayDialogs[model].gameObject);
			}
			_loadedOverlayDialogs.Remove(model);
			_dialogModelMappings.Remove(model.Key);
		}
	}

	public UIDialogModel GetDialogModel(UIDialogModel model)
	{
		return GetDialogModel(model.Key);
	}

	public UIDialogModel GetDialogModel(string dialogKey)
	{
		if (_dialogModelMappings.ContainsKey(dialogKey))
		{
			return _dialogModelMappings[dialogKey];
		}
		return null;
	}

	// ReSharper disable once MemberCanBePrivate.Global
	public static T GetLoadedDialog<T>() where T : OverlayUIDialog
	{
		foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> dialogPair in Instance._loadedOverlayDialogs)
		{
			// Returns the first entry of type T in dictionary enumeration order, so with several
			// loaded dialogs of one type the choice is not tied to any key.
			if (dialogPair.Value is T)
			{
				return dialogPair.Value as T;
			}
		}

		return default(T);
	}

	public static T GetLoadedDialog<T>(string dialogKey) where T : OverlayUIDialog
	{
		foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> dialogPair in Instance._loadedOverlayDialogs)
		{
			if (dialogPair.Key.Key == dialogKey)
			{
				// The first key match is returned even when its dialog is not a T, and in that
				// case the result is null.
				return dialogPair.Value as T;
			}
		}

		return default(T);
	}

	public T GetLoadedDialog<T>(UIDialogModel model) where T : OverlayUIDialog
	{
		return GetLoadedDialog<T>(model.Key);
	}

	public static OverlayUIDialog ShowDialog(string dialogKey, params object[] data)
	{
		if (Instance == null)
		{
			return null;
		}
		UIDialogModel model = Instance.GetDialogModel(dialogKey);
		if (model == null)
		{
			Log.Error(Log.QUAVINIX_APP_CHANNEL, "Dialog Key not found: " + dialogKey, null);
			return null;
		}
		return Instance.ShowDialog<OverlayUIDialog>(model, data);
	}

	public static T ShowDialog<T>(string dialogKey, params object[] data) where T : OverlayUIDialog
	{
		if (Instance == null)
		{
			return default(T);
		}
		UIDialogModel model = Instance.GetDialogModel(dialogKey);
		if (model == null)
		{
			Log.Error(Log.QUAVINIX_APP_CHANNEL, "Dialog Key not found: " + dialogKey, null);
			return default(T);
		}
		return Instance.ShowDialog<T>(model, data);
	}

	public T ShowDialog<T>(string dialogKey) where T : OverlayUIDialog
	{
		UIDialogModel model = GetDialogModel(dialogKey);
		if (model == null)
		{
			Log.Error(Log.QUAVINIX_APP_CHANNEL, "Dialog Key not found: " + dialogKey, null);
			return default(T);
		}
		return ShowDialog<T>(model, (object[]) null);
	}

	public static OverlayUIDialog ShowDialog(string dialogKey)
	{
		if (Instance == null)
		{
			return null;
		}
		UIDialogModel model = Instance.GetDialogModel(dialogKey);
		if (model == null)
		{
			Log.Error(Log.QUAVINIX_APP_CHANNEL, "Dialog Key not found: " + dialogKey, null);
			return null;
		}
		// The null literal reaches data as a null array, so the dialog's parameterless Construct
		// runs.
		return Instance.ShowDialog<OverlayUIDialog>(model, null);
	}

	public T ShowDialog<T>(UIDialogModel dialog) where T : OverlayUIDialog
	{
		return ShowDialog<T>(dialog, null);
	}

	// ReSharper disable once MemberCanBePrivate.Global
	public T ShowDialog<T>(UIDialogModel dialog, params object[] data) where T : OverlayUIDialog
	{
		// Cache the current dialog whether its null or not otherwise it'll create duplicates every time we call it which is fairly often.
		if (GetLoadedDialog<T>(dialog) == null)
		{
			// The lookup is by key, so if the loaded instance is not a T the result is still null,
			// LoadDialog returns early, and nothing is shown.
			LoadDialog(dialog);
		}

		T currentDialog = GetLoadedDialog<T>(dialog);

		// Also check for in-case this was probably called from a unwanted closing animation complete callback. grr.
		if (currentDialog)
		{
			// Unity's bool conversion is false for a missing or destroyed component, so in that
			// case nothing is shown and null is returned.
			if (dialog.Type == UIDialogModel.DialogType._2D)
			{
				_2DCanvas.SetActive(currentDialog);
			}
			else if (dialog.Type == UIDialogModel.DialogType._2D_Overlay)
			{
				_2DOverlayCanvas.SetActive(currentDialog);
			}
			else
			{

				_3DCanvas.SetActive(currentDialog);
			}

			// DIALOG OPENED
			if (data == null)
			{
				currentDialog.Construct();
			}
			else
			{
				currentDialog.Construct(data);
			}

			currentDialog.DialogKey = dialog.Key;
			currentDialog.ShowDialog();

			Animator animator = currentDialog.GetComponent<Animator>();
			if (animator)
			{
				// Intro fires only when the prefab has an Animator; CloseDialog uses the same
				// Animator for Outro.
				animator.SetTrigger("Intro");
			}
		}

		return currentDialog;
	}

	public static void CloseDialog(UIDialogModel dialog)
	{
		CloseDialog(dialog.Key);
	}

	public static void CloseDialog(string dialogKey)
	{
		if (Instance == null)
		{
			return;
		}
		OverlayUIDialog currentDialog = GetLoadedDialog<OverlayUIDialog>(dialogKey);

		if (currentDialog)
		{
			// Check if it has an animation to play on Close/Leave.
			// Close Animation can supersede the Close function calls.
			Animator animator = currentDialog.GetComponent<Animator>();
			if (animator)
			{
				// Closing is handed to the dialog's OnOutroAnimationComplete through the
				// state-machine behaviour's callback; each call adds one subscription, and
				// DialogOutroComplete and CloseAllOpenDialogs each remove one.
				animator.SetTrigger("Outro");
				AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
				if (callback)
				{
					callback.OnAnimationComplete += currentDialog.OnOutroAnimationComplete;
				}
			}
			else
			{
				// Skip the closing animation all together and just destroy the object.
				Instance.DialogOutroComplete(currentDialog);
			}
		}
	}

	public static bool IsDialogShowing(UIDialogModel model)
	{
		return IsDialogShowing(model.Key);
	}
	public static bool IsDialogShowing(string dialogKey)
	{
		OverlayUIDialog dialog = GetLoadedDialog<OverlayUIDialog>(dialogKey);
		// A key with no loaded dialog counts as not showing.
		return dialog != null ? dialog.IsDialogShowing() : false;
	}

	public static void CloseAllOpenDialogs()
	{
		if (Instance == null)
		{
			return;
		}

		foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> dialogPair in Instance._loadedOverlayDialogs)
		{
			if (dialogPair.Value != null)
			{
				// Closes without the Outro animation and without removing one-off entries, unlike
				// DialogOutroComplete.
				if (dialogPair.Key.Type == UIDialogModel.DialogType._2D)
				{
					Instance._2DCanvas.SetInactive(dialogPair.Value);
				}
				else if (dialogPair.Key.Type == UIDialogModel.DialogType._2D_Overlay)
				{
					Instance._2DOverlayCanvas.SetInactive(dialogPair.Value);
				}
				else
				{
					Instance._3DCanvas.SetInactive(dialogPair.Value);
				}

				Animator animator = dialogPair.Value.GetComponent<Animator>();
				if (animator)
				{
					AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
					if (callback)
					{
						// Drops the handler that CloseDialog may have added.
						callback.OnAnimationComplete -= dialogPair.Value.OnOutroAnimationComplete;
					}
				}
				dialogPair.Value.CloseDialog();
			}
		}
	}

	public void DialogOutroComplete(OverlayUIDialog dialog)
	{
		Animator animator = dialog.GetComponent<Animator>();
		if (animator)
		{
			AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
			if (callback)
			{
				callback.OnAnimationComplete -= dialog.OnOutroAnimationComplete;
			}
		}

		// Searching by value finds the model for this instance, so the matching canvas can
		// deactivate it.
		foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> loadedDialog in _loadedOverlayDialogs)
		{
			if (loadedDialog.Value == dialog)
			{
				if (loadedDialog.Key.Type == UIDialogModel.DialogType._2D)
				{
					_2DCanvas.SetInactive(dialog);
				}
				else if (loadedDialog.Key.Type == UIDialogModel.DialogType._2D_Overlay)
				{
					_2DOverlayCanvas.SetInactive(dialog);
				}
				else
				{
					_3DCanvas.SetInactive(dialog);
				}

				// check if it should be removed.
				if (loadedDialog.Key.CloseOnView())
				{
					// One-off models lose their loaded entry, so the next ShowDialog instantiates
					// a fresh copy; the GameObject is not destroyed here, and the break after it
					// ends the loop before enumeration continues over the modified dictionary.
					_loadedOverlayDialogs.Remove(loadedDialog.Key);
				}
				break;
			}
		}
		dialog.CloseDialog();
	}

	public static bool AnyFullscreenShowing() {
		if (Instance == null)
		{
			return false;
		}

		foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> dialogPair in Instance._loadedOverlayDialogs)
		{
			if (dialogPair.Value != null && dialogPair.Value.IsDialogShowing() && dialogPair.Value.IsFullscreen())
			{
				return true;
			}
		}
		return false;
	}
}

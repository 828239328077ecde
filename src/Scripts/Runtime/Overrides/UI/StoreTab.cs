using UnityEngine;
using UnityEngine.UI;

using Quavinix;


// ******************************************************************************
// * StoreTab -
// ******************************************************************************
public class StoreTab : MonoBehaviour
{
	// Delegates ...
	public delegate void OnClickedHandler( StoreContextModel context );

	// Public Properties
	// -----------------
	public StoreContextModel Context { get; private set; }

	public StorePanelView Panel { get; private set; }

	// Public Data
	// -----------
	public GameObject Active;
	public GameObject Inactive;

	public Image Icon;

	// Private Fields
	// --------------
	private OnClickedHandler _handler;

	// ******************************************************************************
	// * Populate
	// ******************************************************************************
	public void Populate( StoreContextModel context, OnClickedHandler clickHandler, StorePanelView panel )
	{
		// Store Context
		Context = context;

		// Store Panel
		Panel = panel;

		// Store Click Handler
		_handler = clickHandler;

		// Setup Sprite
		Icon.sprite = StoreManager.GetContextIcon( context );

		// Start in the inactive state ...
		Active.SetActive( false );
		// Every tab starts unselected. OnTabChanged later decides which one is shown.
		Inactive.SetActive( true );
		// The GameObject takes its context's name.
		name = Context.ContextName;
	}

	// ******************************************************************************
	// * OnTabChanged
	// ******************************************************************************
	public void OnTabChanged( StoreContextModel context )
	{
		// Something Changed .. so Update UI ...
		Active.SetActive( Context == context );
		// Exactly one of Active or Inactive is shown. The panel is visible only when this tab's
		// context is the selected one.
		Inactive.SetActive(Context != context );

		// Show the correct Panel to correspond with this tab
		Panel.gameObject.SetActive( Context == context );
	}

	// ******************************************************************************
	// * _onClicked
	// ******************************************************************************
	public void _onClicked()
	{
		// Populate must run before any click, because _handler is assigned only there and is
		// invoked without a null check.
		GenericAudioPlayer.PlaySFX( "SFX_ui_generic_confirmation" );

		// Tell UI Something Clicked ...
		_handler( Context );
	}
}

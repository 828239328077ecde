/*
 * Connects a Match3State to its on-screen parts and turns the state's events into visuals.
 * Populate must run first: it creates the layout, asset factory, board, effects and move selector,
 * populates the HUD and UI, and subscribes to the state's action and phase events. From then on,
 * phase changes drive the rest: the startup sequence (gem snap, intro banner, touch input,
 * first-time dialog), shuffles, scrim fades, the outro banner and the end-of-game dialogs.
 * CustomDispose unsubscribes from the state first, then disposes and destroys the child views and
 * turns off both cameras.
 */
#region Using

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Quavinix.MatchThreeGame
{
	public class Match3View : DisposableBehaviour
{
	#region Fields and Properties
	/// <summary>
	/// Assigned only by Populate and set back to null in CustomDispose, so every handler below
	/// assumes Populate has run.
	/// </summary>
	public Match3State State { get; private set; }

	public Camera Camera3D;
	public Camera Camera2D;

	public AssetFactory Factory { get; private set; }
	public Layout Layout { get; private set; }

	public BoardView Board { get; private set; }
	public EffectsView Effects { get; private set; }

	public Match3UI UI;
	public HudView Hud;

	public Image Background;
	public SpriteRenderer Scrim;

	/// <summary>
	/// Built in StartupGemLayer from ShowIntroBanner and the gem layer's StartupComplete, and
	/// dropped in CustomDispose.
	/// </summary>
	protected ActionToggle _startupComplete;

	#endregion

	#region Public methods

	/// <summary>
	/// State is assigned before the MoveSelector is built because its constructor subscribes
	/// through Parent.State. Layout and Factory are also created before Board and Effects, and each
	/// of them is given this view.
	/// </summary>
	public void Populate(Match3State state)
	{
		State = state;

		Camera2D.gameObject.SetActive(true);
		Camera3D.gameObject.SetActive(true);

		Layout = new Layout(this);
		Factory = AssetFactory.Create(this);
		Board = BoardView.Create(this);
		Effects = EffectsView.Create(this);
		Hud.Populate(this);
		UI.Populate(this);

		// The background sprite is loaded from the player's zone bundle, using the asset name
		// stored on the state's model.
		Background.sprite = AssetManager.LoadAsset<Sprite>(Match3Player.Instance.ZoneBundleName, State.Model.Background);

		_moveSelector = new MoveSelector(this);
		State.ProcessActionsEvent += OnProcessActions;
		State.Phase.ChangedEvent += Phase_ChangedEvent;
		// Hands the state a delegate so that it can ask the effects view whether visuals have
		// finished.
		State.CheckVisualsComplete = Effects.CheckVisualsComplete;
		// Resets the Disposed flag so that this behaviour can be populated again after an earlier
		// dispose.
		Disposed = false;

		// A zero-length fade to transparent, whose completion callback deactivates the scrim
		// object.
		HideScrim(0f);
	}

	/// <summary>
	/// The state event handlers are removed before any child view is torn down, so a late state
	/// callback cannot reach a half-disposed view.
	/// </summary>
	protected override void CustomDispose()
	{
		if (State != null) State.ProcessActionsEvent -= this.OnProcessActions;
		if (State != null) State.Phase.ChangedEvent -= Phase_ChangedEvent;
		if (State != null) State.CheckVisualsComplete = null;

		// The static banner event is unsubscribed here as well, in case the intro banner never
		// finished. Removing a handler that was never added does nothing.
		M3IntroBanner.FinishedEvent -= OnBannerComplete;
		_startupComplete  = null;

		if (_moveSelector != null) _moveSelector.Dispose();
		_moveSelector= null;

		Background.sprite = null;

		if (Effects != null) Effects.Dispose();
		if (Hud != null) Hud.Dispose();
		if (Board != null) Board.Dispose();
		if (Layout != null) Layout.Dispose();
		if (Factory != null) Factory.Dispose();

		State = null;

		DestroyObject(Factory.gameObject);
		DestroyObject(Board.gameObject);
		DestroyObject(Effects.gameObject);

		Layout = null;
		Board = null;
		Effects = null;
		Factory = null;

		Camera2D.gameObject.SetActive(false);
		Camera3D.gameObject.SetActive(false);
		
		if (_ftueDialog)
		{
			_ftueDialog.OnDialogClosed -= OnFTUEDismissed;
		}
		
		_ftueDialog = null;
	}

	#endregion

	#region Private and protected methods	

	private MoveSelector _moveSelector;
	private FTUEDialog _ftueDialog;

	/// <summary>
	/// Plays the actions stored on State rather than the list argument. The effects call receives
	/// the inverse of isStaticMove, and the match sound plays once for each batch.
	/// </summary>
	private void OnProcessActions(ActionList actions, bool isStaticMove)
	{
		Effects.ProcessActionList(State.Actions, !isStaticMove);
		AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.MatchSFX]);
	}

	private void Phase_ChangedEvent(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
	{
		switch (newValue)
		{
			case Match3State.PlayPhase.Startup:
				Startup();
				break;

			case Match3State.PlayPhase.ProcessingShuffle:
				if (UI != null) UI.ShowShuffle();
				Board.GemLayerView.Shuffle(State.OnShuffleComplete);
				break;

			case Match3State.PlayPhase.StartSlingshotBoost:
			case Match3State.PlayPhase.StartShuffleBoost:
				ShowScrim(Match3Data.Global.ScrimTransitionTime);
				break;

			case Match3State.PlayPhase.EndOfShuffle:
				HideScrim(Match3Data.Global.ScrimTransitionTime);
				break;

			case Match3State.PlayPhase.ExecuteSlingshotBoost:
				Hud._cancelPowerup();
				HideScrim(Match3Data.Global.ScrimTransitionTime);
				break;

			// The scrim is hidden only when coming from a boost-start phase, because those are the
			// phases that showed it.
			case Match3State.PlayPhase.WaitingForStaticMove:
				if (oldValue == Match3State.PlayPhase.StartShuffleBoost || oldValue == Match3State.PlayPhase.StartSlingshotBoost)
					HideScrim(Match3Data.Global.ScrimTransitionTime);
				break;
				
			case Match3State.PlayPhase.EndLoseOutOfMoves:
				UIDialogManager.ShowDialog("M3LoseDialog", Board.State.Hud, "extra_moves_1");
				break;
				
			case Match3State.PlayPhase.EndLoseOutOfTime:
			case Match3State.PlayPhase.EndLoseOutOfShuffles:
				// After a delay of 3 on the Updater, this fires the player exit event, with no
				// dialog shown.
				Updater.ExecuteDelayed(() => Match3Player.FireOnExitEvent(), 3);
				break;

			case Match3State.PlayPhase.ShowOutroBanner:
				ShowOutroBanner();
				break;

			case Match3State.PlayPhase.EndWin:
				// Players who have beaten this level before get the replay variant of the win
				// dialog.
				string dialogName = State.PreviouslyBeaten ? "M3WinReplayDialog" : "M3WinDialog";
				UIDialogManager.ShowDialog(dialogName, State, Board.State.Hud);
				break;
		}
	}

	#endregion

	#region Startup

	private void Startup()
	{
		StartupGemLayer();
	}

	/// <summary>
	/// The startup chain runs in this order: the gem layer snaps into place, then the toggle built
	/// from ShowIntroBanner and the gem layer's StartupComplete shows the intro banner, then
	/// OnBannerComplete, and finally StartupComplete.
	/// </summary>
	private void StartupGemLayer()
	{
		_startupComplete = new ActionToggle(ShowIntroBanner, Board.GemLayerView.StartupComplete);
		Board.GemLayerView.Startup(GemLayerView.StartupEffects.Snap);
		if (UI != null) UI.EnableOptionButton(true);
	}

	/// <summary>
	/// The action argument is not used. The handler is subscribed before the dialog is shown so
	/// that the banner's finish event cannot be missed.
	/// </summary>
	private void ShowIntroBanner(Action action)
	{
		M3IntroBanner.FinishedEvent += OnBannerComplete;
		UIDialogManager.ShowDialog("M3IntroBanner", Board.State.Hud);
	}

	private void OnBannerComplete()
	{
		// Unsubscribing first means a repeated finish event cannot start the game a second time.
		M3IntroBanner.FinishedEvent -= OnBannerComplete;
		StartupComplete();
	}

	/// <summary>
	/// Turns on single-touch input on the 2D camera, limited to the gem layer mask, and tells the
	/// state that the game has started. It then shows the board's first-time dialog only when the
	/// key is non-empty, the player data manager is available and the step is not yet complete.
	/// </summary>
	private void StartupComplete()
    {
		UI.EnableOptionButton(true);
		SimpleTouchManager.EnableSingleTouchMode(Camera2D, (int)Match3.GemLayerMask, 0.2f);

		State.OnGameStartComplete();

		HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;

		if (Board.Board.FTUEDialogKey != string.Empty && dataManager 
			&& !dataManager.GetPlayerModel().IsFTUEStepCompleted(Board.Board.FTUEStep))
		{
			UIDialogManager.Instance.LoadDialog(Board.Board.FTUEDialogKey);
			_ftueDialog = UIDialogManager.ShowDialog(Board.Board.FTUEDialogKey) as FTUEDialog;
			_ftueDialog.OnDialogClosed += OnFTUEDismissed;
		}
		else if (GlobalGameDataManager.ShowFTUEStepDialog(Board.Board.FTUEStep))
		{
		}
	}
	
	/// <summary>
	/// Marks the first-time step complete, saves player data and drops the dialog reference.
	/// </summary>
	private void OnFTUEDismissed()
	{
		HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
				
		GlobalGameDataManager.MarkFTUEComplete(Board.Board.FTUEStep);
		dataManager.SaveData(true);
				
		if (_ftueDialog)
		{
			_ftueDialog.OnDialogClosed -= OnFTUEDismissed;
		}
		
		_ftueDialog = null;
	}

	#endregion

	#region Outro

	private void ShowOutroBanner()
	{
		UI.EnableOptionButton(false);

		// Only a winner sees the outro banner. Any other result moves straight to post-game
		// completion.
		if (Board.State.Hud.State == HudState.PlayState.Winner)
		{
			M3OutroBanner.FinishedEvent += OutroBannerComplete;
			UIDialogManager.ShowDialog("M3OutroBanner");
		}
		else
		{
			OutroBannerComplete();
		}
	}

	private void OutroBannerComplete()
	{
		// On the non-winner path the handler was never added, so this removal does nothing.
		M3OutroBanner.FinishedEvent -= OutroBannerComplete;
		State.OnPostGameVisualsComplete();
	}

	#endregion

	/// <summary>
	/// Activates the scrim, then tweens its colour from the current value to the global scrim
	/// colour over the given time, using an ease-out cubic curve.
	/// </summary>
	public void ShowScrim(float time)
	{
		if (Scrim != null)
		{

			Scrim.gameObject.SetActive(true);
			LeanTween.value(Scrim.gameObject, Scrim.color, Match3Data.Global.GetScrimColor(), time)
				.setOnUpdate((Color newValue) => Scrim.color = newValue)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnComplete(OnShowScrimComplete);
		}	
	}

	public void HideScrim(float time)
	{
		if (Scrim != null)
		{
			// Fades to fully transparent black. The object stays active until OnHideScrimComplete
			// runs.
			LeanTween.value(Scrim.gameObject, Scrim.color, new Color(0f, 0f, 0f, 0f), time)
				.setOnUpdate((Color newValue) => Scrim.color = newValue)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnComplete(OnHideScrimComplete);
		}
	}

	public void OnShowScrimComplete()
	{
		
	}

	public void OnHideScrimComplete()
	{
		if (Scrim != null)
		{
			Scrim.gameObject.SetActive(false);
		}
	}
}

}

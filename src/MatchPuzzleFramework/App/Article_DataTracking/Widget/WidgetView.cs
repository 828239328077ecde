using System;
using TMPro;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	/// <summary>
	/// Shows a widget's goal countdown, meter arrow and animations. Amount counts collections
	/// started, and AmountShowing counts those whose collect animation has played.
	/// </summary>
	[RequireComponent( typeof( Animator ) )]
	public class WidgetView	: BaseElementView
	{
		public TextMeshPro		CountdownText;
		public Animator			CharacterAnimator;
		public GameObject		CollectionWorldAnchor;
		public GameObject		SpawnWorldAnchor;
		public GameObject 		HudContainer;
		public GameObject 		CharacterContainer;
		public SpriteRenderer	EffectIcon;
		public SpriteRenderer	CollectionIcon;
		public SpriteRenderer	BlockerIcon;
		public GameObject 		ArrowRotation;

		// Properties:
		public WidgetElement	Widget			=> Element as WidgetElement;
		public Animator 		Animator		{ get; private set; }
		public int				Amount			{ get; private set; }
		public int				AmountShowing	{ get; private set; }
		public int 				GoalAmount		=> Widget.InstanceData.Goal.Amount;
		public int				Color			{ get; private set; }
		public bool 			CollectionInProgress { get; private set; }

		protected Vector3		_collectionWorldPosition = Vector3.zero;
		public Vector3 			CollectionWorldPosition {
			get	{
				// Cached on first read from the 3D camera to screen space to the 2D camera. Later
				// camera or icon moves are not reflected.
				if( !_collectionWorldPostionCalculated ) {
					// Translate to screenspace, then the 2d z plane, then out to the world.
					Vector3 iconPost	= View.Parent.Camera3D.WorldToScreenPoint( CollectionIcon.transform.position );
					Vector3 worldPost	= View.Parent.Camera2D.ScreenToWorldPoint( iconPost );
					_collectionWorldPosition = worldPost;
					_collectionWorldPostionCalculated = true;
				}
				return _collectionWorldPosition;
			}
		}

		protected Vector3		_spawnWorldPosition = Vector3.zero;
		public Vector3 			SpawnWorldPosition {
			get	{
				// Same one-time projection as CollectionWorldPosition.
				if( !_spawnWorldPostionCalculated ) {
					// Translate to screenspace, then the 2d z plane, then out to the world.
					Vector3 spawnPost	= View.Parent.Camera3D.WorldToScreenPoint( SpawnWorldAnchor.transform.position );
					Vector3 worldPost	= View.Parent.Camera2D.ScreenToWorldPoint( spawnPost );
					_spawnWorldPosition = worldPost;
					_spawnWorldPostionCalculated = true;
				}
				return _spawnWorldPosition;
			}
		}

		protected Action		_triggerCallback;
		protected bool			_collectionWorldPostionCalculated;
		protected bool			_spawnWorldPostionCalculated;

		// Hashes.
		private static int		TRIGGER_INTRO		= Animator.StringToHash( "Intro" );
		private static int		TRIGGER_NO_INTRO	= Animator.StringToHash( "NoIntro" );
		private static int		TRIGGER_OUTRO		= Animator.StringToHash( "Outro" );
		private static int		TRIGGER_COLLECTED	= Animator.StringToHash( "Collected" );
		private static int		TRIGGER_RESET		= Animator.StringToHash( "Reset" );
		private static int		BOOL_TRIGGERED		= Animator.StringToHash( "Triggered" );
		private static int		TRIGGER_PROGRESS1	= Animator.StringToHash( "Progress1" );
		private static int		TRIGGER_PROGRESS2	= Animator.StringToHash( "Progress2" );
		private static int		TRIGGER_PROGRESS3	= Animator.StringToHash( "Progress3" );
		private static int		TRIGGER_PROGRESS4	= Animator.StringToHash( "Progress4" );
		private static int		TRIGGER_PROGRESS5	= Animator.StringToHash( "Progress5" );

		protected override void CustomDispose()
			{ Animator = null; }

		protected override void InternalFactoryCreation()
		{
			Animator							= GetComponent<Animator>();
			transform.localScale				= new Vector3( Widget.InstanceData.Scale,   Widget.InstanceData.Scale,   Widget.InstanceData.Scale   );
			transform.localPosition				= Widget.InstanceData.Offset;
			CharacterContainer.transform.localScale		= Widget.InstanceData.CharScale;
			CharacterContainer.transform.eulerAngles	= Widget.InstanceData.CharRotation;
			HudContainer.transform.localPosition= Widget.InstanceData.MeterOffset;
			HudContainer.transform.localScale	= Widget.InstanceData.MeterScale;
			Amount								= 0;
			AmountShowing						= 0;

			// Update visuals
			GemData	gemData 						= Match3Data.Gems[Widget.InstanceData.Goal.Name];
			Color								= ( int )gemData.Color;
			_progress							= 0f;

			GemData goalGem 													= null;
			GemData spawnGem 													= null;
			BlockerData spawnBlocker 											= null;
			if(Widget.InstanceData.Goal.Name != string.Empty && 
				Match3Data.Gems.ContainsKey(Widget.InstanceData.Goal.Name))
			{
				goalGem = Match3Data.Gems[Widget.InstanceData.Goal.Name];
			}

			// SpawnGemName takes priority. TargetGemName is used only when the spawn name is empty
			// or unknown.
			if(Widget.InstanceData.SpawnGemName != string.Empty && 
				Match3Data.Gems.ContainsKey(Widget.InstanceData.SpawnGemName))
			{
				spawnGem = Match3Data.Gems[Widget.InstanceData.SpawnGemName];
			}
			else
			if(Widget.InstanceData.TargetGemName != string.Empty && 
				Match3Data.Gems.ContainsKey(Widget.InstanceData.TargetGemName))
			{
				spawnGem = Match3Data.Gems[Widget.InstanceData.TargetGemName];
			}

			if(Widget.InstanceData.SpawnBlockerName != string.Empty && 
				Match3Data.Blockers.ContainsKey(Widget.InstanceData.SpawnBlockerName))
			{
				spawnBlocker = Match3Data.Blockers[Widget.InstanceData.SpawnBlockerName];
			}
			// The icons are optional. A null renderer or an unknown name leaves the current sprite
			// in place.
			if(goalGem != null && CollectionIcon != null)
			{
				CollectionIcon.sprite = View.Parent.Factory.CreateGoalSprite( goalGem.Model.Name );
			}

			if(spawnGem != null && EffectIcon != null)
			{
				EffectIcon.sprite = View.Parent.Factory.CreateGoalSprite( spawnGem.Model.Name );
			}

			if(spawnBlocker != null && BlockerIcon != null)
			{
				BlockerIcon.sprite = View.Parent.Factory.CreateGoalSprite( spawnBlocker.Model.Name );
			}

			// With both amounts at 0, this shows the full goal count and puts the arrow at zero
			// rotation.
			UpdateHud();

			// Validate Animator.
			if( Widget.Widget.Model.HasIntro )
			{
				Animator.SetTrigger( TRIGGER_INTRO );
				CharacterAnimator.SetTrigger ("Intro");
			}
			else
				{
				Animator.SetTrigger( TRIGGER_NO_INTRO );
				CharacterAnimator.SetTrigger ("NoIntro");
			}

			CollectionInProgress = false;
		}


		// Increments each time a gem notifies of intent to Collect
		public void NotifyCollectionStarted()
			{ Amount++; }

		// Called only when the gem triggers its collected animation
		public void NotifyCollected()
		{
			// The display is capped at the goal, while Amount keeps any surplus for the next
			// cycle.
			AmountShowing = Mathf.Min( Amount, GoalAmount );
			UpdateHud();
			// Once the goal is reached, no progress or collect animation is started here.
			if( AmountShowing < GoalAmount ) {
				if( Widget.Widget.Model.UseProgressionVisuals ) {
					UpdateProgress();
				} else {
					// Collected re-triggers only after _collectedComplete clears the flag, so
					// rapid collections play a single animation.
					if( !CollectionInProgress ) {
						Animator.SetTrigger( TRIGGER_COLLECTED );
						CharacterAnimator.SetTrigger ("Collected");
						CollectionInProgress = true;
					}
				}
			}
		}


		public void UpdateHud(){
			int showAmount = Math.Min( AmountShowing, GoalAmount ); 
			CountdownText.text = ( GoalAmount - showAmount ).ToString();

			// GoalAmount must be above 0, because 0 / 0 in float gives NaN. For example, 3 of 8
			// gives 0.375 of MeterFullRotation.
			_progress = ( float )showAmount / ( float )GoalAmount;
			float meterLerp = Widget.InstanceData.MeterLerpTime;
			float meterRot = Widget.InstanceData.MeterFullRotation;
			LeanTween.rotateLocal( ArrowRotation, new Vector3( 0, 0, ( _progress ) * meterRot ), meterLerp );
		}

		public void ResetHud(){
			float meterLerp 	= Widget.InstanceData.MeterLerpTime;
			float meterRot 		= Widget.InstanceData.MeterFullRotation;
			// Rotates relative to the arrow's current angle by a full meter turn, which assumes
			// the arrow is at full.
			LeanTween.rotateAround(ArrowRotation, Vector3.forward, -(meterRot), meterLerp );

			int showAmount = Math.Min( AmountShowing, GoalAmount ); 
			CountdownText.text = ( GoalAmount - showAmount ).ToString();
		}


		//  TRIGGER CALLBACK -------------------------------

		// Need to know when the widget is actually triggered (ie. one task is complete).

		// Feedback relay from represented model. 
		public void ProcessTrigger( Action triggerCallback )
		{
			_triggerCallback = triggerCallback;
			View.Parent.ShowScrim( Match3Data.Global.ScrimTransitionTime );
			Animator.SetBool ( BOOL_TRIGGERED, true );
			CharacterAnimator.SetBool ("Triggered", true);
		}


		//  INTRO CALLBACK ---------------------------------

		// When the widget is dropped onto the screen and displays its animation, 
		//   the gems/character cannot begin to trigger the widget's call back.
		//   ( so thats two callbacks for widgets over other view objects.. )

		// Relay from animator event. ( window opened & exited ).
		public void _IntroComplete()
			{ }
		
		//  COLLECTED CALLBACK ---------------------------------

		// After the last gem collect request is called, the board can continue 
		//   to the next cascade.
		// If someone is already checking for this condition, it can be delayed until the collection is completed 
		//   and re-checked. No-one should be checking for inprocess.  One collection per design as well.

		// Relay from animator event. ( window opened & exited ).
		public void _collectedComplete()
		{
			CollectionInProgress = false;
		}

		//To be called once when the filling animation is complete.
		public void _TriggerEffect()
		{
			//Kill the trigger
			Animator.SetBool ( BOOL_TRIGGERED, false );
			CharacterAnimator.SetBool ("Triggered", false);

			//Do the callback
			_triggerCallback();
			_triggerCallback = null;
		}

		//  Called from the animator after the widget completes its internal trigger effect animations
		//   ie. widget done cleaning up the board, its over.
		public void _TriggerEffectComplete()
		{
			View.Parent.HideScrim( Match3Data.Global.ScrimTransitionTime );
			Animator.ResetTrigger( TRIGGER_COLLECTED );
			CharacterAnimator.ResetTrigger("Collected" );

			// TriggerOnce widgets leave with Outro. Others reset and carry any surplus into the
			// next cycle.
			if( Widget.InstanceData.TriggerOnce ) {
				Animator.SetTrigger( TRIGGER_OUTRO );
				CharacterAnimator.SetTrigger ("Outro");
			}
			else {
				// Reset.
				Animator.ResetTrigger( TRIGGER_PROGRESS1 );
				Animator.ResetTrigger( TRIGGER_PROGRESS2 );
				Animator.ResetTrigger( TRIGGER_PROGRESS3 );
				Animator.ResetTrigger( TRIGGER_PROGRESS4 );
				Animator.SetTrigger( TRIGGER_RESET );
				CharacterAnimator.SetTrigger ("Reset");
				_progressStage	= 0;
				// For example, Amount 10 with goal 8 leaves 2, which becomes the shown amount.
				Amount -= GoalAmount;
				AmountShowing = Amount;
				ResetHud();
			}
		}
		//  Progression calls -----------------

		private int				_progressStage	= 0;
		private float			_progress;

		// Encapsulate to make the MVC simpler.
		private void UpdateProgress() {
			// Which stage are we at.
			int newStage	= 0;
			// Scans from the highest threshold down, so the stage is the index of the highest
			// threshold met plus 1, or 0 if none is met. Thresholds must be ascending: with {0.25,
			// 0.5, 0.75}, a progress of 0.6 gives stage 2.
			for( int i = Widget.Widget.Model.ProgressStageCount - 1; i >= 0; --i ) {
				if( _progress >= Widget.Widget.Model.ProgressThreshold[ i ] ) {
					newStage	= i + 1;
					break;
				}
			}
			// Going in all directions to simplify logic updates without risk of repeated animations.
			if( newStage != _progressStage ) {
				_progressStage	= newStage;
				// Only stages 1 to 5 have triggers, and higher stages fire nothing.
				switch( _progressStage ) {
					case 1: { Animator.SetTrigger( TRIGGER_PROGRESS1 ); break; }
					case 2: { Animator.SetTrigger( TRIGGER_PROGRESS2 ); break; }
					case 3: { Animator.SetTrigger( TRIGGER_PROGRESS3 ); break; }
					case 4: { Animator.SetTrigger( TRIGGER_PROGRESS4 ); break; }
					case 5: { Animator.SetTrigger( TRIGGER_PROGRESS5 ); break; }
				}
			}
		}

	}
}

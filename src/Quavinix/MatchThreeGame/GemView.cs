/*
 * Drives a gem's on-board visuals through Animator triggers and reports back to callers when
 * animations reach set points. After InternalFactoryCreation a view sits inactive at the origin;
 * AssignToGemLayer parents it under the anchor for its row and column, subscribes to the gem's
 * move events, activates it and fires a start trigger chosen by CreationMethod. While attached,
 * OnMoved re-parents and positions it on every move and OnMoveComplete bounces it and plays the
 * drop sound; ExtractFromGemLayer detaches it and drops those subscriptions. Most Trigger methods
 * store a caller's handler before firing, and the underscore-prefixed methods later invoke and
 * clear it through NotifyComplete or NotifySync.
 */
using UnityEngine;
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame
{
	[RequireComponent( typeof( Animator ) )]
	public class GemView : BaseElementView
	{
		public GameObject CodeAnchor;

		/// <summary>
		/// Parent transform for the ice BlockerView built in CreateInitialBlockers.
		/// </summary>
		public GameObject BlockerContainer;

		public GameObject ArtContainer;

		public Animator Animator { get; private set; }

		public BlockerView Ice { get; private set; }

		/// <summary>
		/// Null when Element is not a GemElement; Data, Row, Col and Name all go through it and so
		/// assume a GemElement.
		/// </summary>
		public GemElement Gem
		{
			get
			{
				return Element as GemElement;
			}
		}

		public GemData Data
		{
			get
			{
				return Gem.Data;
			}
		}

		public int Row
		{
			get
			{
				return Gem.Row;
			}
		}

		public int Col
		{
			get
			{
				return Gem.Col;
			}
		}
		
		public string Name
		{
			get
			{
				return Gem.Name;
			}
		}

		/// <summary>
		/// Snap and Spawn both just reset the Animator; Emit fires Emit; Shuffle fires ShuffleIn
		/// and passes on the completion handler.
		/// </summary>
		public enum CreationMethod
		{
			Snap,
			Emit,
			Spawn,
			Shuffle
		}

		/// <summary>
		/// Receives the GemView that reached the animation point.
		/// </summary>
		public delegate void GemActionHandler( GemView gem );

		/// <summary>
		/// Hashed once per type; each string must match a trigger parameter in the Animator
		/// controller.
		/// </summary>
		private static int TRIGGER_RESET					= Animator.StringToHash( "Reset" );
		private static int TRIGGER_EMIT						= Animator.StringToHash( "Emit" );
		private static int TRIGGER_SPAWN_VIA_MATCH			= Animator.StringToHash( "SpawnViaMatch" );
		private static int TRIGGER_SPAWN_PREGAME_BOOST		= Animator.StringToHash( "SpawnPregameBoost" );
		private static int TRIGGER_SPAWN_VIA_WIDGET			= Animator.StringToHash( "SpawnViaWidget" );
		private static int TRIGGER_DESTROY_VIA_MATCH		= Animator.StringToHash( "DestroyViaMatch" );
		private static int TRIGGER_DESTROY_VIA_BOMB			= Animator.StringToHash( "DestroyViaBomb" );
		private static int TRIGGER_DESTROY_VIA_FLAME		= Animator.StringToHash( "DestroyViaFlame" );
		private static int TRIGGER_DESTROY_VIA_RAINBOW		= Animator.StringToHash( "DestroyViaRainbow" );
		private static int TRIGGER_DESTROY_VIA_RAINBOW_PROCEED	= Animator.StringToHash( "DestroyViaRainbowProceed" );
		private static int TRIGGER_HINT_LEFT				= Animator.StringToHash( "HintLeft" );
		private static int TRIGGER_HINT_RIGHT				= Animator.StringToHash( "HintRight" );
		private static int TRIGGER_HINT_UP					= Animator.StringToHash( "HintUp" );
		private static int TRIGGER_HINT_DOWN				= Animator.StringToHash( "HintDown" );
		private static int TRIGGER_HINT_STATIONARY			= Animator.StringToHash( "HintStationary" );
		private static int TRIGGER_SWAP_LEFT				= Animator.StringToHash( "SwapLeft" );
		private static int TRIGGER_SWAP_RIGHT				= Animator.StringToHash( "SwapRight" );
		private static int TRIGGER_SWAP_UP					= Animator.StringToHash( "SwapUp" );
		private static int TRIGGER_SWAP_DOWN				= Animator.StringToHash( "SwapDown" );
		private static int TRIGGER_SWAP_LEFT_SECONDARY		= Animator.StringToHash( "SwapLeftSecondary" );
		private static int TRIGGER_SWAP_RIGHT_SECONDARY		= Animator.StringToHash( "SwapRightSecondary" );
		private static int TRIGGER_SWAP_UP_SECONDARY		= Animator.StringToHash( "SwapUpSecondary" );
		private static int TRIGGER_SWAP_DOWN_SECONDARY		= Animator.StringToHash( "SwapDownSecondary" );
		private static int TRIGGER_MERGE_LEFT				= Animator.StringToHash( "MergeLeft" );
		private static int TRIGGER_MERGE_RIGHT				= Animator.StringToHash( "MergeRight" );
		private static int TRIGGER_MERGE_UP					= Animator.StringToHash( "MergeUp" );
		private static int TRIGGER_MERGE_DOWN				= Animator.StringToHash( "MergeDown" );
		private static int TRIGGER_MERGE_STATIONARY			= Animator.StringToHash( "MergeStationary" );
		private static int TRIGGER_SHAKE					= Animator.StringToHash( "Shake" );
		private static int TRIGGER_BOUNCE					= Animator.StringToHash( "Bounce" );
		private static int TRIGGER_BOMB_EXPLODE				= Animator.StringToHash( "BombExplode" );
		private static int TRIGGER_RAINBOW_BOMB_HOLD		= Animator.StringToHash( "RainbowSpawnBomb" );
		private static int TRIGGER_RAINBOW_EXTRACT			= Animator.StringToHash( "RainbowExtract" );
		private static int TRIGGER_RAINBOW_EXPLODE			= Animator.StringToHash( "RainbowExplode" );
		private static int TRIGGER_COLLECT					= Animator.StringToHash( "Collect" );
		private static int TRIGGER_COLLAPSE					= Animator.StringToHash( "Collapse" );
		private static int TRIGGER_BOX						= Animator.StringToHash( "Box" );
		private static int TRIGGER_UNBOX					= Animator.StringToHash( "Unbox" );
		private static int TRIGGER_SHUFFLE_OUT				= Animator.StringToHash( "ShuffleOut" );
		private static int TRIGGER_SHUFFLE_IN				= Animator.StringToHash( "ShuffleIn" );
		private static int TRIGGER_MERGE_EXPLODE			= Animator.StringToHash( "MergeExplode" );

		/// <summary>
		/// One slot each: a new Trigger call replaces any handler still pending without invoking
		/// it.
		/// </summary>
		GemActionHandler _syncHandler;
		GemActionHandler _completionHandler;

		protected override void CustomDispose()
		{
			// The handler is removed before Dispose so OnBlockerDestroyed cannot run for this ice
			// during teardown.
			if( Ice != null )
			{
				Ice.DestroyedEvent -= this.OnBlockerDestroyed;
				Ice.Dispose();
				Ice = null;
			}

			Animator = null;

			// Removing a handler that is not subscribed does nothing, so this is harmless after
			// ExtractFromGemLayer already removed them.
			if( Gem != null )
			{
				Gem.MovedEvent -= this.OnMoved;
			}

            if (Gem != null)
			{
				Gem.MoveCompleteEvent -= this.OnMoveComplete;
			}
		}

		protected override void InternalFactoryCreation()
		{
			Animator = GetComponent<Animator>();

			// Kept inactive at the origin until AssignToGemLayer places and activates it.
			transform.position = Vector3.zero;
			gameObject.SetActive( false );
		}

		public void AssignToGemLayer( CreationMethod method, GemActionHandler completionHandler = null )
		{
			// Uses the gem's current Row and Col, so the gem must already be placed on the board.
			transform.SetParent( View.GemLayerView.Anchors[ Row, Col ].transform );
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
			
			// Each call adds one subscription per event, so it has to be balanced by
			// ExtractFromGemLayer or CustomDispose before the next assignment.
			Gem.MovedEvent += this.OnMoved;
            Gem.MoveCompleteEvent += this.OnMoveComplete;

			// Activation comes before the switch because TriggerReset does nothing while the
			// Animator is inactive.
			gameObject.SetActive( true );

			switch( method )
			{
				case CreationMethod.Snap:
					TriggerReset();
					break;

				case CreationMethod.Emit:
					TriggerEmit();
					break;

				case CreationMethod.Spawn:
					TriggerReset();
					break;

				case CreationMethod.Shuffle:
					TriggerShuffleIn( completionHandler );
					break;
			}
		}

		/// <summary>
		/// Moves only the world x and y to another cell's anchor and keeps z and the parent, so the
		/// next OnMoved snaps it back under its own anchor.
		/// </summary>
		public void AdjustForVisualMergeSwap( CellCoord coord )
		{
			Vector3 pos = View.GemLayerView.Anchors[ coord.Row, coord.Col ].transform.position;
			transform.position = new Vector3( pos.x, pos.y, transform.position.z );
		}

		/// <summary>
		/// Chain and box are handed to the ContainerView at this cell; the as cast means that cell
		/// object must be a ContainerView or the call throws. A boxed gem hides its ice until
		/// RevealBoxedContents.
		/// </summary>
		public void CreateInitialBlockers()
		{
			if( Gem.Ice != null )
			{
				Ice = View.Parent.Factory.CreateBlockerView( View, Gem.Ice, BlockerContainer.transform );
				Ice.DestroyedEvent += this.OnBlockerDestroyed;
			}

			if( Gem.Chain != null )
			{
				ContainerView container = View.CellObjects[ Row, Col ] as ContainerView;
				container.SetChain( this, Gem.Chain );
			}

			if( Gem.Box != null )
			{
				ContainerView container = View.CellObjects[ Row, Col ] as ContainerView;
				container.SetBox( this, Gem.Box );

				if( Ice != null )
				{
					Ice.gameObject.SetActive( false );
				}

				Animator.SetTrigger( TRIGGER_BOX );
			}
		}

		/// <summary>
		/// Ice, if any, is told to unbox before the Unbox trigger fires.
		/// </summary>
		public void RevealBoxedContents()
		{
			if( Ice != null )
			{
				Ice.UnboxBlocker();
			}

			Animator.SetTrigger( TRIGGER_UNBOX );
		}

		/// <summary>
		/// Changes only the model; the view reacts through other paths.
		/// </summary>
		public void UnlockChainedContents()
		{
			Gem.MarkAsChainMobilized();
		}

		public void UnlockBoxedContents()
		{
			Gem.MarkAsBoxMobilized();
		}

		/// <summary>
		/// Passing true keeps the current world position under the new parent; once unsubscribed,
		/// model moves no longer reposition this view.
		/// </summary>
		public void ExtractFromGemLayer( Transform newParent )
		{
			transform.SetParent( newParent, true );
			
			Gem.MovedEvent -= this.OnMoved;
            Gem.MoveCompleteEvent -= this.OnMoveComplete;
		}

		/// <summary>
		/// Extracted gems sit at local z -0.2, others at 0, keeping x and y unchanged.
		/// </summary>
		public void SetExtractionLayerZ( bool extracted )
		{
			if( extracted )
			{
				transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, -0.2f );
			}
			else
			{
				transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, 0 );
			}
		}

		/// <summary>
		/// SetParent keeps world position, so a state other than Static or Moving only changes the
		/// parent and leaves the gem where it was.
		/// </summary>
		protected void OnMoved( GemElement gem )
		{
			transform.SetParent( View.GemLayerView.Anchors[ Row, Col ].transform );

			switch( Gem.GemState )
			{
				case GemElement.GemStateType.Static:
					transform.localPosition = Vector3.zero;
					break;

				case GemElement.GemStateType.Moving:
					Vector3 destPos = View.GemLayerView.AnchorsWorldCoords[ Row, Col ];
					Vector3 sourcePos = View.GemLayerView.AnchorsWorldCoords[ Gem.PrevCell.Row, Gem.PrevCell.Col ];

					// Linear interpolation between anchor world positions: from (2, 0, 0) to (2,
					// -1, 0) with ParametricMoveDistance 0.4 gives (2, -0.4, 0).
					Vector3 pos = sourcePos + ( ( destPos - sourcePos ) * Gem.ParametricMoveDistance );
					transform.position = pos;
					break;
			}
		}
		
		protected void OnMoveComplete( GemElement gem )
		{
			TriggerBounce();

			// The drop sound name is looked up by the DropSFX index into AudioItemNames.
			AudioController.Play( Match3Data.Global.AudioItemNames[ Match3Data.Global.DropSFX ] );
		}

		public void TriggerReset()
		{
			// Only trigger if behind the scenes of not being set to an inactive pool manager
			if( Animator.isActiveAndEnabled )
			{
				// Clearing pending reset, hint, shake and bounce triggers first stops one that is
				// still pending from firing after this reset.
				Animator.ResetTrigger( TRIGGER_RESET );
				Animator.ResetTrigger( TRIGGER_HINT_LEFT );
				Animator.ResetTrigger( TRIGGER_HINT_RIGHT );
				Animator.ResetTrigger( TRIGGER_HINT_UP );
				Animator.ResetTrigger( TRIGGER_HINT_DOWN );
				Animator.ResetTrigger( TRIGGER_HINT_STATIONARY );
				Animator.ResetTrigger( TRIGGER_SHAKE );
				Animator.ResetTrigger( TRIGGER_BOUNCE );
				Animator.SetTrigger( TRIGGER_RESET );
			}
		}

		/// <summary>
		/// No handler is stored, so any earlier completion handler stays pending.
		/// </summary>
		public void TriggerEmit()
		{
			Animator.SetTrigger( TRIGGER_EMIT );
		}

		/// <summary>
		/// The three spawn variants share one pattern: store the handler, fire the trigger;
		/// _SpawnComplete later invokes it.
		/// </summary>
		public void TriggerSpawnViaMatch( GemActionHandler spawnFinishedHandler )
		{
			_completionHandler = spawnFinishedHandler;

			Animator.SetTrigger( TRIGGER_SPAWN_VIA_MATCH );
		}

		public void TriggerSpawnViaPregameBoost( GemActionHandler spawnFinishedHandler )
		{
			_completionHandler = spawnFinishedHandler;

			Animator.SetTrigger( TRIGGER_SPAWN_PREGAME_BOOST );
		}

		public void TriggerSpawnViaWidget( GemActionHandler spawnFinishedHandler )
		{
			_completionHandler = spawnFinishedHandler;

			Animator.SetTrigger( TRIGGER_SPAWN_VIA_WIDGET );
		}

		/// <summary>
		/// Shake, bounce, collapse and collect store no handler; _ShakeComplete returns the gem to
		/// reset.
		/// </summary>
		public void TriggerShake()
		{
			Animator.SetTrigger( TRIGGER_SHAKE );
		}

		public void TriggerBounce()
		{
			Animator.SetTrigger( TRIGGER_BOUNCE );
		}

		public void TriggerCollapse()
		{
			Animator.SetTrigger( TRIGGER_COLLAPSE );
		}

		public void TriggerCollect()
		{
			Animator.SetTrigger( TRIGGER_COLLECT );
		}

		/// <summary>
		/// Two-stage callbacks: _BombUnblocked invokes unblockHandler midway and
		/// _BombExplosionComplete invokes destructionHandler at the end. TriggerMergeNonRainbow and
		/// TriggerRainbowExplode use the same pair of slots.
		/// </summary>
		public void TriggerBombExplode( GemActionHandler unblockHandler, GemActionHandler destructionHandler )
		{
			_syncHandler = unblockHandler;
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_BOMB_EXPLODE );
		}

		public void TriggerMergeNonRainbow( GemActionHandler unblockHandler, GemActionHandler destructionHandler )
		{
			_syncHandler = unblockHandler;
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_MERGE_EXPLODE );
		}

		/// <summary>
		/// The handler fires from _RainbowStartBeams through the completion slot.
		/// </summary>
		public void TriggerRainbowExtract( GemActionHandler startBeamsHandler )
		{
			_completionHandler = startBeamsHandler;

			Animator.SetTrigger( TRIGGER_RAINBOW_EXTRACT );
		}

		public void TriggerRainbowExplode( GemActionHandler unblockHandler, GemActionHandler destructionHandler )
		{
			_syncHandler = unblockHandler;
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_RAINBOW_EXPLODE );
		}

		public void TriggerRainbowBombHold()
		{
			Animator.SetTrigger( TRIGGER_RAINBOW_BOMB_HOLD );
		}

		public void TriggerDestroyViaMatch( GemActionHandler destructionHandler )
		{
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_DESTROY_VIA_MATCH );
		}

		public void TriggerDestroyViaBomb( GemActionHandler destructionHandler )
		{
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_DESTROY_VIA_BOMB );
		}
		
		public void TriggerDestroyViaFlame( GemActionHandler destructionHandler )
		{
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_DESTROY_VIA_FLAME );
		}

		/// <summary>
		/// First of two steps: this fires DestroyViaRainbow with no handler, and
		/// TriggerDestroyViaRainbow later fires DestroyViaRainbowProceed with one.
		/// </summary>
		public void TriggerHitByRainbow()
		{
			Animator.SetTrigger( TRIGGER_DESTROY_VIA_RAINBOW );
		}

		public void TriggerDestroyViaRainbow( GemActionHandler destructionHandler )
		{
			_completionHandler = destructionHandler;

			Animator.SetTrigger( TRIGGER_DESTROY_VIA_RAINBOW_PROCEED );
		}

		public void TriggerHintStationary()
		{
			Animator.SetTrigger( TRIGGER_HINT_STATIONARY );
		}

		/// <summary>
		/// Directions other than the four listed fire nothing.
		/// </summary>
		public void TriggerHint( Direction dir )
		{
			switch( dir )
			{
				case Direction.Left:
					Animator.SetTrigger( TRIGGER_HINT_LEFT );
					break;

				case Direction.Right:
					Animator.SetTrigger( TRIGGER_HINT_RIGHT );
					break;

				case Direction.Up:
					Animator.SetTrigger( TRIGGER_HINT_UP );
					break;

				case Direction.Down:
					Animator.SetTrigger( TRIGGER_HINT_DOWN );
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Primary mover with isMerge false and Left fires Reset then SwapLeft and plays the swap
		/// sound; the partner gem called with primaryMover false fires Reset then SwapLeftSecondary
		/// and no sound. A non-primary merge ignores dir and uses MergeStationary.
		/// </summary>
		public void TriggerSwap( Match3.Direction dir, bool primaryMover, GemActionHandler swapDoneHandler, bool isMerge )
		{
			_completionHandler = swapDoneHandler;

			// Unlike TriggerReset, this neither checks that the Animator is active nor clears
			// other pending triggers.
			Animator.SetTrigger( TRIGGER_RESET );
			
			if( primaryMover )
			{
				if( isMerge )
				{
					switch( dir )
					{
						case Direction.Left:
							Animator.SetTrigger( TRIGGER_MERGE_LEFT );
							break;

						case Direction.Right:
							Animator.SetTrigger( TRIGGER_MERGE_RIGHT );
							break;

						case Direction.Up:
							Animator.SetTrigger( TRIGGER_MERGE_UP );
							break;

						case Direction.Down:
							Animator.SetTrigger( TRIGGER_MERGE_DOWN );
							break;

						default:
							break;
					}
				}
				else
				{
					switch( dir )
					{
						case Direction.Left:
							Animator.SetTrigger( TRIGGER_SWAP_LEFT );
							break;

						case Direction.Right:
							Animator.SetTrigger( TRIGGER_SWAP_RIGHT );
							break;

						case Direction.Up:
							Animator.SetTrigger( TRIGGER_SWAP_UP );
							break;

						case Direction.Down:
							Animator.SetTrigger( TRIGGER_SWAP_DOWN );
							break;

						default:
							break;
					}
				}

				AudioController.Play( Match3Data.Global.AudioItemNames[ Match3Data.Global.SwapSFX ] );
			}
			else
			{
				if( isMerge )
				{
					Animator.SetTrigger( TRIGGER_MERGE_STATIONARY );
				}
				else
				{
					switch( dir )
					{
						case Direction.Left:
							Animator.SetTrigger( TRIGGER_SWAP_LEFT_SECONDARY );
							break;

						case Direction.Right:
							Animator.SetTrigger( TRIGGER_SWAP_RIGHT_SECONDARY );
							break;

						case Direction.Up:
							Animator.SetTrigger( TRIGGER_SWAP_UP_SECONDARY );
							break;

						case Direction.Down:
							Animator.SetTrigger( TRIGGER_SWAP_DOWN_SECONDARY );
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// ShuffleOut and ShuffleIn report through _ShuffleOutComplete and _ShuffleInComplete
		/// respectively.
		/// </summary>
		public void TriggerShuffleOut( GemActionHandler shuffleCompletion )
		{
			_completionHandler = shuffleCompletion;

			Animator.SetTrigger( TRIGGER_SHUFFLE_OUT );
		}

		public void TriggerShuffleIn( GemActionHandler shuffleCompletion )
		{
			_completionHandler = shuffleCompletion;

			Animator.SetTrigger( TRIGGER_SHUFFLE_IN );
		}

		/// <summary>
		/// Hint and shake ends return to reset and invoke no handler, so a stored completion
		/// handler survives them.
		/// </summary>
		public void _HintComplete()
		{
			TriggerReset();
		}

		/// <summary>
		/// These completion methods all forward to NotifyComplete and so invoke whichever handler
		/// the last storing Trigger call left.
		/// </summary>
		public void _SwapComplete()
		{
			NotifyComplete();
		}

		public void _SpawnComplete()
		{
			NotifyComplete();
		}
		
		public void _ShakeComplete()
		{
			TriggerReset();
		}

		public void _DestroyComplete()
		{
			NotifyComplete();
		}

		/// <summary>
		/// Midway point of a two-stage animation; uses the separate sync slot so the completion
		/// handler stays for the end.
		/// </summary>
		public void _BombUnblocked()
		{
			NotifySync();
		}

		public void _BombExplosionComplete()
		{
			NotifyComplete();
		}

		public void _RainbowStartBeams()
		{
			NotifyComplete();
		}

		public void _ShuffleOutComplete()
		{
			NotifyComplete();
		}

		public void _ShuffleInComplete()
		{
			NotifyComplete();
		}

		private void NotifySync()
		{
			// Copied and cleared before invoking, so the handler may start a new Trigger that
			// stores a fresh handler without it being wiped; a second call with nothing stored
			// does nothing.
			GemActionHandler handler = _syncHandler;
			_syncHandler = null;

			if( handler != null )
			{
				handler( this );
			}
		}

		private void NotifyComplete()
		{
			// Same copy-then-clear order as NotifySync, applied to the completion slot.
			GemActionHandler handler = _completionHandler;
			_completionHandler = null;

			if( handler != null )
			{
				handler( this );
			}
		}

		private void OnBlockerDestroyed( BlockerView blocker )
		{
			// Only this view's own ice is disposed; events for any other blocker are ignored.
			if( blocker == Ice )
			{
				Ice.Dispose();
				Ice = null;
			}
		}
	}
}

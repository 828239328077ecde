/*
 * Builds and tracks the gem visuals for one board. Initialize lays out a grid of anchor objects,
 * requests a GemView for each gem already in the board state, and subscribes to every emitter so
 * that emitted gems also get views. GemsByRuid maps each gem's Ruid to its view and backs
 * TryGetGemAt; views register and unregister themselves through AddGemView and RemoveGemView.
 * Shuffle is a two-phase animation: shuffled gems fly out, then fly back in, and the caller's
 * callback runs after the last one lands. InitializeWorldAnchors reads Anchors, so it needs
 * Initialize first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Quavinix.MatchThreeGame
{
	public class GemLayerView : DisposableBehaviour
	{
		public enum StartupEffects
		{
			Snap,
			SpawnIn,
			FlyIn
		}

		private Action _shuffleCallback;
		private int _shuffOutCount;
		private int _shuffInCount;
		public BoolToggle StartupComplete{ get; private set; }

		public void Initialize( BoardView parent )
		{
			Parent = parent;

			// create/instantiate the anchor spots
			Anchors = new GameObject[ Board.Rows, Board.Columns ];
			AnchorsWorldCoords = new Vector3[Board.Rows, Board.Columns];
			for( int row = 0; row < Board.Rows; row++ )
			{
				for( int col = 0; col < Board.Columns; col++ )
				{
					// Columns run along +x and rows along -y, so row 0 sits at the top; row 2, col
					// 3 lands at local (3, -2, 0).
					Vector3 offsetPos = new Vector3( col, -row, 0.0f );
					Anchors[ row, col ] = ObjectUtil.CreateEmptyObject( "GemSpot [" + row + "," + col + "]", transform );
					Anchors[ row, col ].transform.localPosition = new Vector3( offsetPos.x, offsetPos.y, 0.0f );
				}
	        }

			GemsByRuid = new Dictionary<int, GemView>();
			for( int row = 0; row < Board.Rows; row++ )
			{
				for( int col = 0; col < Board.Columns; col++ )
				{
					GemElement initialGem = State.TryGetGemAt( row, col );
					if( initialGem != null )
					{
						GemView gv = Parent.Parent.Factory.RequestGemView( Parent, initialGem );
						gv.AssignToGemLayer( GemView.CreationMethod.Snap );
						gv.CreateInitialBlockers();

						// Dictionary.Add throws if two gems share a Ruid.
						GemsByRuid.Add( gv.Ruid, gv );
					}
				}
			}
			
	        // EMITTERS
	        foreach( EmitterElement elem in State.EmittersByRuid.Values )
	        {
	             elem.GemEmittedEvent	+= OnGemEmitted;
	        }

			StartupComplete = new BoolToggle( false );
			StartupComplete.SetValue( false );
		}

		public void InitializeWorldAnchors()
		{
			for( int row = 0; row < Board.Rows; row++ )
			{
				for( int col = 0; col < Board.Columns; col++ )
				{
					// The world positions are copied once and do not follow later moves of this
					// transform.
					AnchorsWorldCoords[ row, col ]
						= Anchors[ row, col ].transform.TransformPoint( Vector3.zero );
				}
			}
		}

		public void Startup( StartupEffects sfx )
		{
			StartupComplete.SetValue( true );
		}

		public GemView TryGetGemAt( int row, int col )
		{
			GemElement ge = State.TryGetGemAt( row, col );
			// Returns null for an empty cell; a gem in state without a registered view makes the
			// indexer throw.
			return ge == null ? null : GemsByRuid[ge.Ruid];
		}

		public void OnGemEmitted( GemElement gem )
		{
			GemView gv = Parent.Parent.Factory.RequestGemView( Parent, gem );
			gv.AssignToGemLayer( GemView.CreationMethod.Emit );
			GemsByRuid.Add( gem.Ruid, gv );
		}


		// NOTE: called from the GemView (Apply/Return) not from this layer
		public void AddGemView( GemView view )
		{
			GemsByRuid.Add( view.Gem.Ruid, view );
		}

		// NOTE: called from the GemView (Apply/Return) not from this layer
		public void RemoveGemView( GemView view )
		{
			if( view != null && view.Gem != null )
			{
				GemsByRuid.Remove( view.Gem.Ruid );
			}
		}

		public void Shuffle(Action shuffleCallback){
			_shuffleCallback = shuffleCallback;

			Updater.ExecuteDelayed(() => {
				// Counting happens inside the delayed action, so the count covers gems flagged
				// WasShuffled when the out phase starts.
				_shuffOutCount = 0;
				foreach(GemView gem in GemsByRuid.Values)
				{
					if(gem.Gem.WasShuffled){
						_shuffOutCount++;
						// A separate random delay per gem staggers the animations instead of
						// moving all gems at once.
						float random = RandomService.Inst.Master.NextFloat(Match3Data.Global.ShuffleRandomDelay);
						Updater.ExecuteDelayed(() => {
							gem.TriggerShuffleOut(OnShuffleOutComplete);
						}, random);
					}
				}
				// The in phase expects as many completions as the out phase started.
				_shuffInCount = _shuffOutCount;
			}, Match3Data.Global.ShuffleOutDelay);
		}

			void OnShuffleOutComplete(GemView ignored)
			{
				_shuffOutCount--;

				// The in phase starts only after the last shuffle-out finishes.
				if(_shuffOutCount == 0)
				{
					Updater.ExecuteDelayed(() => {
						foreach(GemView gem in GemsByRuid.Values)
						{
							// The same WasShuffled filter selects the views that went out,
							// matching _shuffInCount.
							if(gem.Gem.WasShuffled){
								float random = RandomService.Inst.Master.NextFloat(Match3Data.Global.ShuffleRandomDelay);
								Updater.ExecuteDelayed(() => {
									gem.AssignToGemLayer(GemView.CreationMethod.Shuffle, OnShuffleInComplete);
								}, random);
							}
						}
					}, Match3Data.Global.ShuffleInDelay);
				}
			}

			void OnShuffleInComplete(GemView ignored)
			{
				_shuffInCount--;

				if(_shuffInCount == 0)
				{
					// Runs once, when the last shuffled gem has finished returning.
					_shuffleCallback();
				}
			}

	// PROPERTIES

		// PARENT
		private BoardView Parent { get; set; }
		private Layout Layout { get { return Parent.Parent.Layout; } }

		// STATE
			private BoardState State { get { return Parent.Parent.State.Board; } }
			private BoardModel Board { get { return Parent.Parent.State.Model; } }

		// SUB-OBJECTS
		// gem slots and their associated gems
		public GameObject[,] Anchors{ get; private set; }
		public Vector3[,] AnchorsWorldCoords{ get; private set; }
		public Dictionary<int, GemView> GemsByRuid{ get; private set; }

		protected override void CustomDispose()
		{
			foreach( GemView gv in GemsByRuid.Values )
			{
				// Views go back to the factory before Parent is cleared, because this loop reaches
				// the factory through Parent.
				Parent.Parent.Factory.ReturnGemView( gv );
			}
			GemsByRuid.Clear();

			Parent = null;
		}
	}
}

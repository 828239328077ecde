/*
 * Applies one step of damage to an ice, chain or box blocker once two conditions hold: its trigger
 * has fired, and the cell's contents are not held by an immobilizing box. StartEffect finds the
 * blocker view and either sets each condition or waits on it. The ruid and box events set their
 * flag and, after Element.Delay, call CheckProcessDelayed, which starts the fatigue only when both
 * flags are true. When the blocker reports fatigue complete, the effect unblocks and finishes.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class BlockerFatigueEffect : BaseEffect
	{
		protected GemView _gem;
		protected BlockerView _blocker;
		protected bool _triggered;
		protected bool _unboxed;

		/// <summary>
		/// Unhooks the trigger handler in case the trigger never fired, and clears both gates for
		/// reuse.
		/// </summary>
		protected override void OnReturnToFactory()
		{
			_gem = null;
			_blocker = null;
			_triggered = false;
			_unboxed = false;
			if ( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect( ElementalAction action, float delayIgnored)
		{
			_gem = GemLayer.GemsByRuid[ Element.Blocker.Gem.Ruid ];
			switch ( Element.Blocker.Type )
			{
				case Match3.BlockerType.Ice:
					_blocker = _gem.Ice;
					break;
				case Match3.BlockerType.Chain:
					_blocker = ((ContainerView) Board.CellObjects[ Element.Row, Element.Col ]).Chain;
					break;
				case Match3.BlockerType.Box:
					_blocker = ((ContainerView) Board.CellObjects[ Element.Row, Element.Col ]).Box;
					break;
			}

			// Only a non-box blocker in a cell whose box is immobilized must wait for the box to
			// release its contents; a box blocker or a free cell counts as already unboxed.
			if ( _blocker.Blocker.Type != Match3.BlockerType.Box &&
			     ((ContainerView) Board.CellObjects[ Element.Row, Element.Col ]).IsBoxImmobilized )
			{
				((ContainerView) Board.CellObjects[ Element.Row, Element.Col ]).Box.BoxMobilizeContentsEvent += OnBoxMobilizeContents;
			}
			else
			{
				this._unboxed = true;
			}
			Debug.LogFormat( "GemFatigue [{0},{1}] {2}: HP {3}", Element.Row, Element.Col, Element.Blocker.Name, Element.Blocker.PendingHP );

			if ( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				_triggered = true;
				CheckProcessDelayed();
			}
		}
		
		private void OnBoxMobilizeContents( BlockerView blocker )
		{
			blocker.BoxMobilizeContentsEvent -= OnBoxMobilizeContents;
			_unboxed = true;
			if ( Element.Delay > 0.0f )
			{
				Updater.ExecuteDelayed( CheckProcessDelayed, Element.Delay );
			}
			else
			{
				CheckProcessDelayed();
			}
		}

		private void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			_triggered = true;
			if ( Element.Delay > 0.0f )
			{
				Updater.ExecuteDelayed( CheckProcessDelayed, Element.Delay );
			}
			else
			{
				CheckProcessDelayed();
			}
		}

		private void CheckProcessDelayed()
		{
			// Both gates are required, so whichever event arrives second is the one that starts
			// the fatigue.
			if ( _triggered && _unboxed )
			{
				Debug.LogFormat( "(T) GemFatigue [{0},{1}] {2}: HP {3}", Element.Row, Element.Col,
					Element.Blocker.Name,
					Element.Blocker.PendingHP );
				_blocker.FatigueCompleteEvent += OnFatigueApplied;
				_blocker.ApplyFatigue();
			}
		}

		private void OnFatigueApplied( BlockerView ignored )
		{
			_blocker.FatigueCompleteEvent -= OnFatigueApplied;

			Parent.UnblockEffect( this );
			Parent.FinishEffect( this );
		}
	}
}

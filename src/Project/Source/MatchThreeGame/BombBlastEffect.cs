/*
 * Plays a bomb blast on one cell. After its trigger ruid or the given delay, it unblocks dependent
 * effects at once, highlights the cell's container, and finishes after BlastWaveUnblockTime.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class BombBlastEffect : BaseEffect
	{
		protected override void OnReturnToFactory()
		{
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			if ( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				Updater.ExecuteDelayed( ProcessDelayed, delay );
			}
		}

		protected void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			if ( Element.Delay > 0.0f )
			{
				Updater.ExecuteDelayed( ProcessDelayed, Element.Delay );
			}
			else
			{
				ProcessDelayed();
			}
		}

		protected void ProcessDelayed()
		{
			// Unblocking before the highlight lets following effects go ahead while the blast
			// plays.
			Parent.UnblockEffect( this );

			Board.CellObjects[ Element.Row, Element.Col ].GetComponent<ContainerView>().TriggerHighlight();

			Updater.ExecuteDelayed( this.OnFinished, Match3Data.Global.BlastWaveUnblockTime  );
		}

		protected void OnFinished()
		{
			Parent.FinishEffect( this );
		}
	}
}

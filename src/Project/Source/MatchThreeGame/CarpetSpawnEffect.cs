/*
 * Covers one cell with carpet and credits the carpet goal. A bomb-swap spread covers the cell at
 * once in the swap direction; otherwise the effect waits for its trigger ruid and Element.Delay
 * before covering. In both cases the HUD is notified after CarpetAwardDelay, and then the effect
 * unblocks and finishes.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class CarpetSpawnEffect : BaseEffect
	{
		protected override void OnReturnToFactory()
		{
			if ( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			if ( Element.Action == ActionElement.ActionType.SwapSpreadCarpet )
			{
				DigLayer.Carpets[Element.Row,Element.Col].VisuallyCoverViaBombSwap( Element.Direction );
			    Updater.ExecuteDelayed( this.ProcessDelayed, Match3Data.Global.CarpetAwardDelay  );
                // Returning here keeps a swap spread from also subscribing to the trigger.
                return;
			}
			
			Parent.RuidUnblockedEvent += OnRuidTriggered;
		}

		private void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			Updater.ExecuteDelayed( BeginVisualCarpet, Element.Delay );
		}

		private void BeginVisualCarpet()
		{
			DigLayer.Carpets[Element.Row,Element.Col].VisuallyCover();
		    Updater.ExecuteDelayed( this.ProcessDelayed, Match3Data.Global.CarpetAwardDelay  );
		}

        private void ProcessDelayed()
        {
			Hud.NotifyCollected( Match3.GoalType.Carpet );

            Parent.UnblockEffect( this );
            Parent.FinishEffect( this );
        }

	}
}

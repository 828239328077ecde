/*
 * Runs a rainbow bomb in two phases. The extract animation unblocks dependent effects when its
 * beams start, and the explosion waits until the rainbow sequence for the same cell completes. The
 * effect finishes only after both the cell-unlock callback, which synchronizes the effect, and the
 * destroy callback have fired, in either order.
 */
namespace Quavinix.MatchThreeGame
{
	public class ExplodeRainbowBombEffect : BaseExtractableGemEffect
	{
		protected bool	_syncProcessed;
		protected bool	_destroyProcessed;

		protected override void CustomStart()
		{
			this._syncProcessed = false;
			this._destroyProcessed = false;
			this._gem.SetExtractionLayerZ( true );

			Parent.RainbowSequenceCompleteEvent += Parent_RainbowSequenceCompleteEvent;
		}

		protected override void CustomProcess()
		{
			this._gem.TriggerRainbowExtract( OnStartBeams );
		}

		private void OnStartBeams( GemView gem )
		{
			Parent.UnblockEffect( this );
		}

		private void Parent_RainbowSequenceCompleteEvent( int row, int col )
		{
			// The event is shared by every rainbow bomb, so only the one at this cell reacts.
			if ( Element.Row != row ||
				 Element.Col != col )
			{
				return;
			}

			Parent.RainbowSequenceCompleteEvent -= Parent_RainbowSequenceCompleteEvent;
			this._gem.TriggerRainbowExplode( this.OnUnlockCell, this.OnDestroyCompleted );
		}

		protected void OnUnlockCell( GemView gem )
		{
			Parent.SynchronizeEffect( this );
			this._syncProcessed = true;

			this.CheckFinished();
		}

		protected void OnDestroyCompleted( GemView gem )
		{
			this._destroyProcessed = true;
			this.CheckFinished();
		}

		protected void CheckFinished()
		{
			if ( this._syncProcessed &&
				 this._destroyProcessed )
			{
				Parent.FinishEffect( this );
			}
		}
	}
}

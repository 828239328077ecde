/*
 * Explodes a standard bomb gem. It unblocks dependent effects at once, then finishes only after
 * both the cell-unlock callback, which synchronizes the effect, and the destroy callback have
 * returned, in either order.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class ExplodeStandardBombEffect : BaseExtractableGemEffect
	{
		protected bool	_syncProcessed;
		protected bool	_destroyProcessed;

		protected override void CustomStart()
		{
			this._syncProcessed = false;
			this._destroyProcessed = false;
			this._gem.SetExtractionLayerZ( true );
		}

		protected override void CustomProcess()
		{
			Parent.UnblockEffect( this );
			this._gem.TriggerBombExplode( this.OnUnlockCell, this.OnDestroyCompleted );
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

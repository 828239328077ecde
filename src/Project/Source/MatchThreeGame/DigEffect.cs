/*
 * Waits for the trigger ruid that matches its element, then unblocks and finishes on the next
 * frame; it does no visual work.
 */
namespace Quavinix.MatchThreeGame
{
	public class DigEffect : BaseEffect
	{
		protected override void OnReturnToFactory()
		{
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			Parent.RuidUnblockedEvent += OnRuidTriggered;
		}

		private void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			Updater.ExecuteNextFrame( this.OnFinished );
		}

		private void OnFinished()
		{
			Parent.UnblockEffect( this );
			Parent.FinishEffect( this );
		}
	}
}

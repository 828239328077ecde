/*
 * Sends a pair of coins from a cell to the HUD. Both BezierEffects are built at start with coin
 * index 0 and 1 so their arcs split, but they launch only after the trigger ruid or the delay.
 * Each completion adds to a count, and the second one credits the HUD once per coin and then
 * unblocks and finishes the effect.
 */
namespace Quavinix.MatchThreeGame
{
	public class FinaleCoinEffect : BaseEffect
	{
		private BezierEffect _coin1;
		private BezierEffect _coin2;
		private HudView _hud;
		private int _coins;

		protected override void OnReturnToFactory()
		{
			_coin1 = null;
			_coin2 = null;
			_hud = null;
			this.transform.localScale = UnityEngine.Vector3.one;
			if ( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			_hud = Parent.Parent.Hud;
			_coin1 = BezierEffect.CreateCoinToHud( Parent, Element.Row, Element.Col, 0, OnComplete );
			_coin2 = BezierEffect.CreateCoinToHud( Parent, Element.Row, Element.Col, 1, OnComplete );
			// Reset here because a reused instance would otherwise keep the count from its last
			// use.
			_coins = 0;

			if ( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				Updater.ExecuteDelayed( this.StartCollect, delay );
			}
		}

		private void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			StartCollect();
		}

		private void StartCollect()
		{
			Parent.StartVisualEffect( _coin1 );
			Parent.StartVisualEffect( _coin2 );
		}

		private void OnComplete( BezierEffect effect )
		{
			_coins++;
			if ( _coins == 2 )
			{
				_hud.HudState.NotifyFinaleCoinCollected();
				_hud.HudState.NotifyFinaleCoinCollected();

				Parent.UnblockEffect( this );
				Parent.FinishEffect( this );
			}
		}
	}
}

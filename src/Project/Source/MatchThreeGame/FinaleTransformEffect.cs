/*
 * Turns a board gem into a bomb during the finale. After its trigger or delay, it waits until the
 * target gem has no blockers. It then destroys the target and launches a bomb gem from the HUD
 * one-up position to the cell. When that flight ends, it snaps the bomb into the gem layer before
 * unblocking and finishing.
 */
namespace Quavinix.MatchThreeGame
{
	public class FinaleTransformEffect : BaseEffect
	{
		private GemView _target;
		private GemView _bomb;
		private BezierEffect _bezier;

		protected override void OnReturnToFactory()
		{
			_target = null;
			_bomb = null;
			this.transform.localScale = UnityEngine.Vector3.one;
			if ( Parent != null )
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			_target = ExtractElementGem( Element.Row, Element.Col );
			if ( Element.HasTrigger )
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				Updater.ExecuteDelayed( this.ProcessDelayed, delay + Element.Delay );
			}
		}

		private void OnRuidTriggered( int ruid )
		{
			if ( ruid != Element.TriggerRuid )
			{
				return;
			}

			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			ProcessDelayed();
		}

		private void ProcessDelayed()
		{
			// OnBlockersRemoved calls this method again, so the blocker check runs once more
			// before the transform goes ahead.
			if ( _target.Gem.HasBlockers )
			{
				_target.Gem.AllBlockersRemovedEvent += OnBlockersRemoved;
			}
			else
			{ 
				_bezier = BezierEffect.CreateFinaleBomb( Parent, Element.Gem, this.OnComplete );
				Parent.StartVisualEffect( _bezier );
				_target.TriggerDestroyViaMatch( OnTargetDestroyed );
				Parent.Parent.Hud.NotifyFinaleBombAwarded();
				// Only the FinaleTransform action spends a move; other actions that use this
				// effect leave the move count alone.
				if ( Element.Action == ActionElement.ActionType.FinaleTransform )
				{
					State.Board.Hud.Moves.Value--;
				}
			}
		}

		private void OnBlockersRemoved( GemElement element )
		{
			_target.Gem.AllBlockersRemovedEvent -= OnBlockersRemoved;
			ProcessDelayed();
		}

		private void OnTargetDestroyed( GemView gem )
		{
			GemLayer.RemoveGemView( _target );
			Parent.Parent.Factory.ReturnGemView( _target );
		}

		private void OnComplete( BezierEffect bezier )
		{
			// Takes the gem from the Bezier effect inside its callback, which runs before that
			// effect is unblocked and finished.
			_bomb = _bezier.Gem;
			_bomb.AssignToGemLayer( GemView.CreationMethod.Snap, null );
			GemLayer.AddGemView( _bomb );
			Parent.UnblockEffect( this );
			Parent.FinishEffect( this );
		}
	}
}

/*
 * Models a blocker that sits on a gem and is worn down one hit point at a time. When its hit
 * points reach zero it raises DestroyedEvent, and each hit asks the board to check the gem for a
 * new match. PendingHP is a separate counter that the Pending methods move within 0 and the data's
 * MaxHp, while HitPoints changes only through ApplyFatigue and ApplySpawn. Ice and chain blockers
 * on a gem that has a box wait for the box's own DestroyedEvent, then take their hit a frame
 * later.
 */
namespace Quavinix.MatchThreeGame
{
    using System;

    public class BlockerElement : BoardElement
    {
        public event Action<BlockerElement> DestroyedEvent;

        public BlockerData Data { get; private set; }
        public string Name => Data.Name;
        public Match3.BlockerType Type => Data.Type;

        // De-duped from model
        public Match3.MobilityModifier Mobility => Data.Model.Mobility;

        /// <summary>
        /// True when any of the flag bits in target are set on the blocker data, not only when all
        /// of them are; a target combining two flags matches data that has just one of them.
        /// </summary>
        public bool HasProperty(Match3.BlockerProperties target)
        {
            return ((Data.Properties & target) != 0);
        }

        public GemElement Gem { get; private set; }
        public int HitPoints { get; private set; }
        public int PendingHP { get; private set; }

        public BlockerElement(BoardState state, string blockerName, GemElement gem, int hitPoints) :
            base(state)
        {
            Data = Match3Data.Blockers[blockerName];

            Gem = gem;
            HitPoints = hitPoints;
            PendingHP = hitPoints;
        }

        public BlockerElement(BoardState state, BlockerElement clone) : base(state, clone)
        {
            Data = clone.Data;
            HitPoints = clone.HitPoints;
            PendingHP = clone.PendingHP;
        }

        protected override void CustomDispose()
        {
            Data = null;
            Gem = null;
        }

        public void CopyData(BlockerElement that, GemElement parentGem)
        {
            CopyData(that);

            Data = that.Data;
            Gem = parentGem;
            HitPoints = that.HitPoints;
            PendingHP = that.PendingHP;
        }

        public override TypeOfElement ElementType => TypeOfElement.Blocker;
        public override bool IsOnboard => true;

        /// <summary>
        /// Lowers only the pending count, floored at zero; HitPoints is left for ApplyFatigue.
        /// </summary>
        public void ApplyPendingFatigue()
        {
            if (PendingHP > 0)
            {
                PendingHP--;
            }
        }

        public void ApplyFatigue()
        {
            if (HitPoints > 0)
            {
                // Ice and chain blockers under a box defer the hit: the handler is attached to the
                // box and the method returns without touching HitPoints.
                if (Type == Match3.BlockerType.Ice || Type == Match3.BlockerType.Chain)
                {
                    if (Gem.Box != null)
                    {
                        Gem.Box.DestroyedEvent += Box_DestroyedEvent;
                        return;
                    }
                }

                DelayedApplyFatigue();
            }
        }

        /// <summary>
        /// Raises only the pending count, capped at the data's MaxHp; a blocker already at MaxHp is
        /// left unchanged.
        /// </summary>
        public void ApplyPendingSpawn()
        {
            if (PendingHP < Data.MaxHp)
            {
                PendingHP++;
            }
        }

        public void ApplySpawn()
        {
            if (HitPoints < Data.MaxHp)
            {
                HitPoints++;
            }
        }

        /// <summary>
        /// Detaches itself first so one box destruction delivers at most one hit, then defers that
        /// hit to the next frame.
        /// </summary>
        private void Box_DestroyedEvent(BlockerElement obj)
        {
            Gem.Box.DestroyedEvent -= Box_DestroyedEvent;
            Updater.ExecuteNextFrame(DelayedApplyFatigue);
        }

        private void DelayedApplyFatigue()
        {
            // A blocker with HitPoints 1 reaches 0 here and raises DestroyedEvent; connectivity is
            // recomputed only when a listener is attached.
            HitPoints--;
            if (HitPoints == 0)
            {
                if (DestroyedEvent != null)
                {
                    DestroyedEvent(this);
                    State.UpdateConnectivity();
                }
            }

            // Runs on every hit, destroyed or not, so removing a layer can expose a match on the
            // gem.
            State.NotifyCheckForDynamicMatch(Gem);
        }
    }
}

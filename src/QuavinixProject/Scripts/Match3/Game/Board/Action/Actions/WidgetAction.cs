/*
 * Turns a triggered widget into board elements according to its configured effect. Evaluate stores
 * the widget, adds a widget-trigger element for every effect except SpawnBlockers, then calls the
 * matching helper; effects not listed add nothing. Each helper scans the board for candidate gems,
 * shuffles them so the first entries are a random pick, and acts on at most Amount of them, using
 * the stored Widget's ruid as trigger. Because the helpers read the Widget property as well as
 * their parameter, they rely on Evaluate having set it first.
 */
namespace Quavinix.MatchThreeGame
{
    using System.Collections.Generic;
    using System.Linq;
    using Quavinix.MatchThreeGame;

    public class WidgetAction : ElementalAction
    {
        private const int INITIAL_POOL_SIZE = 2;
        /// <summary>
        /// DestroyGems adds two elements per gem after the trigger, so for that effect Amount must
        /// stay at or below 127 to fit these 256 slots.
        /// </summary>
        private const int MAX_ELEMENTS = 256;
        
        public WidgetAction()
            : base(MAX_ELEMENTS)
        {
        }

        public WidgetElement Widget { get; private set; }

        private static SimpleObjectPool<WidgetAction> _pool
            = new SimpleObjectPool<WidgetAction>(INITIAL_POOL_SIZE);

        public static WidgetAction Request()
        {
            return _pool.Request();
        }

        public override void ReturnToPool()
        {
            base.ReturnToPool();
            // Cleared so that a pooled instance keeps no reference to its last widget.
            Widget = null;
            _pool.Return(this);
        }

        public void Evaluate(BoardState state, WidgetElement widget)
        {
            Widget = widget;

            // Where a trigger element is added, it goes in before the effect's elements and so
            // always takes slot 0.
            switch (widget.InstanceData.Effect)
            {
                case Match3.WidgetEffect.SpawnGems:
                    AddElement(
                        ActionElement.CreateWidgetTrigger(
                            state,
                            widget));

                    SpawnGems(state, widget);
                    break;

                case Match3.WidgetEffect.SpawnWeightedBombs:
                    AddElement(
                        ActionElement.CreateWidgetTrigger(
                            state,
                            widget));

                    SpawnWeightedBombs(state, widget);
                    break;

                case Match3.WidgetEffect.TransformGems:
                    AddElement(
                        ActionElement.CreateWidgetTrigger(
                            state,
                            widget));

                    TransformGems(state, widget);
                    break;

                case Match3.WidgetEffect.DestroyGems:
                    AddElement(
                        ActionElement.CreateWidgetTrigger(
                            state,
                            widget));

                    DestroyGems(state, widget);
                    break;

                case Match3.WidgetEffect.RemoveUndesirables:
                    AddElement(
                        ActionElement.CreateWidgetTrigger(
                            state,
                            widget));

                    RemoveUndesirables(state, widget);
                    break;

                // This effect adds no widget-trigger element, only the spawned blockers.
                case Match3.WidgetEffect.SpawnBlockers:
                    SpawnBlockers(state, widget);
                    break;
            }
        }

        public void SpawnGems(BoardState state, WidgetElement widget)
        {
            // Random unblocked basic gems become spawn sites; with Amount 4 and only 3 candidates,
            // three spawns are added, delayed by 0, 1 and 2 times WidgetSpawnDelay.
            List<GemElement> basicGems = FindBasicUnblockedGems(state);

            int targetCount = System.Math.Min(basicGems.Count, widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                AddElement(
                    ActionElement.CreateWidgetSpawnGem(
                        state,
                        widget.InstanceData.SpawnGemName,
                        basicGems[i].Row,
                        basicGems[i].Col,
                        Match3Data.Global.WidgetSpawnDelay * i,
                        widget,
                        Widget.Ruid));
            }
        }

        public void SpawnWeightedBombs(BoardState state, WidgetElement widget)
        {
            List<GemElement> basicGems = FindBasicUnblockedGems(state);

            int targetCount = System.Math.Min(basicGems.Count, widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                // Each spawn draws its own bomb type from the widget's weights.
                GemData gemData = state.Factory.NextWeightedBomb(widget.InstanceData.WeightedBombs);

                AddElement(
                    ActionElement.CreateWidgetSpawnGem(
                        state,
                        gemData.Name,
                        basicGems[i].Row,
                        basicGems[i].Col,
                        Match3Data.Global.WidgetSpawnDelay * i,
                        widget,
                        Widget.Ruid));
            }
        }

        public void TransformGems(BoardState state, WidgetElement widget)
        {
            // Targets come from the preferred list: gems named TargetGemName first, then other
            // unblocked gems if the widget allows non-targets.
            List<GemElement> basicGems = FindPreferredBasicUnblockedGems(state, widget.InstanceData);

            int targetCount = System.Math.Min(basicGems.Count, widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                // Every target gets the same SpawnGemName, and the destroy and spawn visual
                // effects come from the widget's instance data.
                AddElement(
                    ActionElement.CreateGemTransform(
                        state,
                        widget.InstanceData.SpawnGemName,
                        basicGems[i].Row,
                        basicGems[i].Col,
                        Widget.InstanceData.DestroyEffect, 
                        Widget.InstanceData.SpawnEffect,
                        Widget.Ruid));
            }
        }

        public void DestroyGems(BoardState state, WidgetElement widget)
        {
            List<GemElement> basicGems = FindPreferredBasicUnblockedGems(state, widget.InstanceData);

            // The cap uses the stored Widget's Amount while the candidates come from the
            // parameter, so both must be the same widget.
            int targetCount = System.Math.Min(basicGems.Count, Widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                // Gems explicitly targetted are normally convertible to scorefall
                if (Widget.InstanceData.AllowCollect)
                {
                    AddElement(
                        ActionElement.CreateRemoveGemDestroy(
                            state,
                            basicGems[i].Row,
                            basicGems[i].Col,
                            basicGems[i].Data.Points,
                            Widget.InstanceData.DestroyEffect,
                            Widget.Ruid));
                }
                else
                {
                    AddElement(
                        ActionElement.CreateRemoveGemAnnihilate(
                            state,
                            basicGems[i].Row,
                            basicGems[i].Col,
                            basicGems[i].Data.Points,
                            Widget.InstanceData.DestroyEffect,
                            Widget.Ruid));
                }

                // Every removed gem also hits its dig, with the widget as trigger, whichever
                // removal kind was used.
                TryAddDig(
                    state,
                    basicGems[i].Row,
                    basicGems[i].Col,
                    0f,
                    Widget.Ruid);
            }
        }

        public void RemoveUndesirables(BoardState state, WidgetElement widget)
        {
            // Remove target gems first, then blocked gems of any type. Turning off
            // non-targets lets FindPreferredBasicUnblockedGems return only targets.
            widget.InstanceData.AllowNonTargets = false;

            // The flag set above stays false on the widget's instance data, so later SpawnBlockers
            // or preferred-gem lookups for the same widget also exclude non-targets.
            List<GemElement> removals = FindPreferredBasicUnblockedGems(state, widget.InstanceData);
            // Blocked gems are appended only when targets fall short, and they never repeat a
            // target because targets are unblocked. With Amount 5 and 2 targets, both targets plus
            // the first 3 shuffled blocked gems are taken.
            if (removals.Count < widget.InstanceData.Amount)
            {
                List<GemElement> blockers = FindBlockedGems(state);
                removals.AddRange(blockers);
            }
            
            int targetCount = System.Math.Min(removals.Count, Widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                GemElement gem = state.TryGetGemAt(removals[i].Row, removals[i].Col);

                // A blocked gem loses one blocker layer and is not removed, so no dig is hit for
                // it.
                BlockerElement nextBlocker = gem.TryGetNextBlocker();
                if (nextBlocker != null)
                {
                    AddElement(
                        ActionElement.CreateFatigueBlocker(
                            state,
                            nextBlocker,
                            removals[i].Row,
                            removals[i].Col,
                            0f,
                            Widget.Ruid));
                }
                else
                {
                    // Gems explicitly targetted are normally convertible to scorefall
                    if (Widget.InstanceData.AllowCollect)
                    {
                        AddElement(
                            ActionElement.CreateRemoveGemDestroy(
                                state,
                                removals[i].Row,
                                removals[i].Col,
                                removals[i].Data.Points,
                                Widget.InstanceData.DestroyEffect,
                                Widget.Ruid));
                    }
                    else
                    {
                        AddElement(
                            ActionElement.CreateRemoveGemAnnihilate(
                                state,
                                removals[i].Row,
                                removals[i].Col,
                                removals[i].Data.Points,
                                Widget.InstanceData.DestroyEffect,
                                Widget.Ruid));
                    }

                    TryAddDig(
                        state,
                        removals[i].Row,
                        removals[i].Col,
                        0f,
                        Widget.Ruid);
                }
            }
        }

        /// <summary>
        /// Builds the recipient list in three tiers, each shuffled and appended only while the list
        /// is still shorter than Amount: preferred unblocked gems; then target-named gems whose
        /// existing blocker of the chosen type is damaged and still has pending hit points; then,
        /// when non-targets were excluded, unblocked basic non-target gems. Each recipient then
        /// gets either that damaged blocker or a new default blocker from the board model.
        /// </summary>
        public void SpawnBlockers(BoardState state, WidgetElement widget)
        {
            // List up all the possible things we can add a blocker onto
            List<GemElement> recipients = FindPreferredBasicUnblockedGems(state, widget.InstanceData);
            recipients.Shuffle();

            if (recipients.Count < widget.InstanceData.Amount)
            {
                List<GemElement> aboves = new List<GemElement>();
                // The second tier scans row by row for target-named gems that already carry
                // blockers.
                for (int row = 0; row < state.Rows; row++)
                {
                    for (int col = 0; col < state.Columns; col++)
                    {
                        GemElement gem = state.TryGetGemAt(row, col);
                        if (gem != null
                            && gem.Name == widget.InstanceData.TargetGemName
                            && gem.HasBlockers)
                        {
                            bool pass = true;
                            // For a blocker type outside these three cases pass stays true, so any
                            // blocked target-named gem qualifies.
                            switch (widget.InstanceData.Blocker)
                            {
                                case Match3.BlockerType.Ice:
                                    pass = gem.Ice != null && gem.Ice.HitPoints < gem.Ice.Data.MaxHp
                                        && gem.Ice.PendingHP != 0;
                                    break;
                                case Match3.BlockerType.Chain:
                                    pass = gem.Chain != null && gem.Chain.HitPoints < gem.Chain.Data.MaxHp
                                        && gem.Chain.PendingHP != 0;
                                    break;
                                case Match3.BlockerType.Box:
                                    pass = gem.Box != null && gem.Box.HitPoints < gem.Box.Data.MaxHp
                                        && gem.Box.PendingHP != 0;
                                    break;
                            }

                            if (pass)
                            {
                                aboves.Add(gem);
                            }
                        }
                    }
                }

                aboves.Shuffle();
                recipients.AddRange(aboves);
            }
            
            // This tier is needed only when non-targets were excluded from the first tier; with
            // AllowNonTargets true, the first tier already held them.
            if (recipients.Count < widget.InstanceData.Amount && !widget.InstanceData.AllowNonTargets)
            {
                List<GemElement> openers = FindBasicUnblockedGems(state);
                List<GemElement> nonTargetOpeners = new List<GemElement>();

                for (int i = 0; i < openers.Count; i++)
                {
                    // FindBasicUnblockedGems also returns target-named gems, so they are filtered
                    // out here to avoid repeating first-tier recipients.
                    if (openers[i].Name != widget.InstanceData.TargetGemName)
                    {
                        nonTargetOpeners.Add(openers[i]);
                    }
                }

                nonTargetOpeners.Shuffle();
                recipients.AddRange(nonTargetOpeners);
            }
            
            // Handle existing blockers
            int targetCount = System.Math.Min(recipients.Count, widget.InstanceData.Amount);
            for (int i = 0; i < targetCount; i++)
            {
                BlockerElement blockerElement = null;
                GemElement recipient = recipients[i];

                // An existing damaged blocker of the requested type is reused for the spawn;
                // otherwise a fresh blocker is built from the model's default with 0 as its last
                // argument.
                switch (widget.InstanceData.Blocker)
                {
                    case Match3.BlockerType.Ice:
                        if (recipient.Ice != null && recipient.Ice.HitPoints < recipient.Ice.Data.MaxHp
                            && recipient.Ice.PendingHP != 0)
                        {
                            blockerElement = recipient.Ice;
                        }
                        else
                        {
                            blockerElement = new BlockerElement(state, state.Model.DefaultIce, recipient, 0);
                        }
                        break;
                    case Match3.BlockerType.Chain:
                        if (recipient.Chain != null && recipient.Chain.HitPoints < recipient.Chain.Data.MaxHp
                            && recipient.Chain.PendingHP != 0)
                        {
                            blockerElement = recipient.Chain;
                        }
                        else
                        {
                            blockerElement = new BlockerElement(state, state.Model.DefaultChain, recipient, 0);
                        }
                        break;
                    case Match3.BlockerType.Box:
                        if (recipient.Box != null && recipient.Box.HitPoints < recipient.Box.Data.MaxHp
                            && recipient.Box.PendingHP != 0)
                        {
                            blockerElement = recipient.Box;
                        }
                        else
                        {
                            blockerElement = new BlockerElement(state, state.Model.DefaultBox, recipient, 0);
                        }
                        break;
                }

                // Every recipient up to the capped count gets one spawn-blocker element triggered
                // by the widget.
                AddElement(
                    ActionElement.CreateSpawnBlocker(
                        state,
                        blockerElement,
                        recipients[i].Row,
                        recipients[i].Col,
                        Widget.Ruid));
            }
        }

        /// <summary>
        /// Scans row by row for basic-colour gems with no next blocker, shuffled so that taking the
        /// first N entries is a random choice.
        /// </summary>
        private List<GemElement> FindBasicUnblockedGems(BoardState state)
        {
            List<GemElement> gems = new List<GemElement>();

            for (int row = 0; row < state.Rows; row++)
            {
                for (int col = 0; col < state.Columns; col++)
                {
                    GemElement gem = state.TryGetGemAt(row, col);
                    if (gem == null) { continue; }

                    if (gem.Data.IsBasicColor && gem.TryGetNextBlocker() == null)
                    {
                        gems.Add(gem);
                    }
                }
            }

            gems.Shuffle();

            return gems;
        }

        /// <summary>
        /// Exact name match on unblocked gems, shuffled.
        /// </summary>
        private List<GemElement> FindUnblockedGemsNamed(
            BoardState state,
            string name)
        {
            List<GemElement> gems = new List<GemElement>();

            for (int row = 0; row < state.Rows; row++)
            {
                for (int col = 0; col < state.Columns; col++)
                {
                    GemElement gem = state.TryGetGemAt(row, col);
                    if (gem == null) { continue; }

                    if (gem.Data.Name == name && gem.TryGetNextBlocker() == null) { gems.Add(gem); }
                }
            }

            gems.Shuffle();
            return gems;
        }

        /// <summary>
        /// Any gem with a next blocker, whatever its colour or name, shuffled.
        /// </summary>
        private List<GemElement> FindBlockedGems(
            BoardState state)
        {
            List<GemElement> gems = new List<GemElement>();

            for (int row = 0; row < state.Rows; row++)
            {
                for (int col = 0; col < state.Columns; col++)
                {
                    GemElement gem = state.TryGetGemAt(row, col);
                    if (gem == null) { continue; }

                    if (gem.TryGetNextBlocker() != null) { gems.Add(gem); }
                }
            }

            gems.Shuffle();
            return gems;
        }

        /// <summary>
        /// Returns shuffled unblocked gems named TargetGemName; when AllowNonTargets is set and
        /// these number fewer than Amount, all other unblocked gems of any kind follow them.
        /// </summary>
        private List<GemElement> FindPreferredBasicUnblockedGems(
            BoardState state,
            WidgetInstanceModel widget)
        {
            List<GemElement> preferred =
                FindUnblockedGemsNamed(
                    state,
                    widget.TargetGemName);

            if (widget.AllowNonTargets && preferred.Count < widget.Amount)
            {
                // Add the extras
                List<GemElement> plus = new List<GemElement>();
                for (int row = 0; row < state.Rows; row++)
                {
                    for (int col = 0; col < state.Columns; col++)
                    {
                        GemElement gem = state.TryGetGemAt(row, col);
                        if (gem == null) { continue; }

                        if (gem.Data.Name != widget.TargetGemName && gem.TryGetNextBlocker() == null)
                        {
                            plus.Add(gem);
                        }
                    }
                }

                // The extras are shuffled on their own, so they never move ahead of the target
                // gems.
                plus.Shuffle();

                preferred.AddRange(plus);
            }

            return preferred;
        }
    }
}

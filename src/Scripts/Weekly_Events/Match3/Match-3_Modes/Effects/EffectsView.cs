/*
 * Turns lists of board actions into running visual effects and tracks them until they end.
 * ProcessActionList picks an effect type for each element of each action and starts it through
 * StartEffect. Effects call back into UnblockEffect, SynchronizeEffect and FinishEffect, and each
 * of those raises a ruid event that other effects listen to in order to chain after one another.
 * _active holds the running effects, and a timer armed on the first start force-finishes
 * everything if they stall. Relic collectors and a pending-extraction counter are also tracked, so
 * CheckVisualsComplete can report when the board has visually settled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Quavinix.MatchThreeGame
{
    public class EffectsView : DisposableBehaviour
    {
        /// <summary>
        /// Set once in Construct. State, Board, GemLayer and DigLayer all read through it, so they
        /// throw until Construct has run.
        /// </summary>
        public Match3View Parent
        {
            get; private set;
        }
        public Match3State State
        {
            get
            {
                return Parent.State;
            }
        }
        public BoardView Board
        {
            get
            {
                return Parent.Board;
            }
        }
        public GemLayerView GemLayer {
            get
            {
                return Parent.Board.GemLayerView;
            }
        }

        public DigLayerView DigLayer
        {
            get
            {
                return Parent.Board.DigLayerView;
            }
        }

        // Tracking active effects
        private UpdateableAction HungEffectChecker;
        /// <summary>
        /// Running effects keyed by the element's TargetRuid, so at most one effect per target ruid
        /// can be active at a time.
        /// </summary>
        private Dictionary<int, BaseEffect> _active = new Dictionary<int, BaseEffect>();
        private List<RelicCollector> _relics;
        /// <summary>
        /// Set to true only while ProcessActionList is running its loop.
        /// </summary>
        private bool _processingActions;

        // Data
        public event Action<int> RuidUnblockedEvent;
        public event Action<int> RuidSynchronizationEvent;
        public event Action<int> RuidCompletedEvent;

        // Rainbow sequecne particulars:
        public event System.Action<int, int> RainbowSequenceCompleteEvent;

        // Active extractions of relics from the dig layer
        private int _activeRelicExtractionCount;

        #region startup / dispose
        /// <summary>
        /// Builds a pooled effect of type T for one element of an action, registers it and starts
        /// it after the given delay.
        /// </summary>
        public T StartEffect<T>(ElementalAction action, ActionElement element, float delay = 0) where T : BaseEffect
        {
            // The stall timer is armed only when the first effect starts on an empty set.
            // FinishEffect disarms it when the set empties again, so there is one timer per busy
            // period.
            if (_active.Count == 0)
            {
                HungEffectChecker = Updater.ExecuteDelayed(OnEffectsHung, 10);
            }

            var e = action.ExtractElement(element);
            BaseEffect effect = Parent.Factory.RequestEffect(typeof(T), this, e);
            // Dictionary.Add throws ArgumentException if another active effect already targets the
            // same ruid.
            _active.Add(effect.Element.TargetRuid, effect);
            effect.StartEffect(action, delay);

            // Returns null if the factory hands back an effect that is not a T.
            return effect as T;
        }

        /// <summary>
        /// Registers an effect that is already built, such as a beam or bezier, and starts it with
        /// no action and no delay. Unlike StartEffect, this does not arm the stall timer when the
        /// set is empty.
        /// </summary>
        public void StartVisualEffect(BaseEffect effect)
        {
            _active.Add(effect.Element.TargetRuid, effect);
            effect.StartEffect(null, 0);
        }

        /// <summary>
        /// Applies the element's unblocked step to the board model, then tells listeners the target
        /// ruid is unblocked. RainbowSequenceEffect and WidgetSpawnGemEffect wait on this event for
        /// their TriggerRuid.
        /// </summary>
        public void UnblockEffect(BaseEffect effect)
        {
            ActionElement element = effect.Element;
            if (element != null && State != null)
            {
                element.ProcessUnblocked(State.Board);
            }

            if (RuidUnblockedEvent != null)
            {
                RuidUnblockedEvent(element.TargetRuid);
            }
        }

        /// <summary>
        /// Same pattern as UnblockEffect, but for the synchronization step and
        /// RuidSynchronizationEvent. RainbowTransformBombEffect uses this event to time its
        /// explosion.
        /// </summary>
        public void SynchronizeEffect(BaseEffect effect)
        {
            ActionElement element = effect.Element;
            if (element != null && State != null)
            {
                element.ProcessSynchronization(State.Board);
            }

            if (RuidSynchronizationEvent != null)
            {
                RuidSynchronizationEvent(element.TargetRuid);
            }
        }

        /// <summary>
        /// Ends an effect. It commits the completed step to the board, announces the ruid, returns
        /// the effect to the factory pool and disarms the stall timer once nothing is left running.
        /// </summary>
        public void FinishEffect(BaseEffect effect)
        {
            ActionElement element = effect.Element;
            // finish effect first in case the processing could break something
            _active.Remove(effect.Element.TargetRuid);

            // Runs after the removal above, so a listener that starts a new effect on the same
            // ruid does not collide with this one in _active.
            element.ProcessCompleted(State.Board);

            if (RuidCompletedEvent != null)
            {
                RuidCompletedEvent(element.TargetRuid);
            }

            // After this the effect belongs to the pool again, so callers must not touch it.
            Parent.Factory.ReturnEffect(effect);

            if(_active.Count == 0 && HungEffectChecker != null)
            {
                Updater.RemoveAction(HungEffectChecker);
                HungEffectChecker = null;
            }
        }

        /// <summary>
        /// Raised by RainbowSequenceEffect once all of its beams have landed, passing the origin
        /// cell.
        /// </summary>
        public void NotifyRainbowSequenceComplete(int row, int col)
        {
            if(RainbowSequenceCompleteEvent != null)
            {
                RainbowSequenceCompleteEvent(row, col);
            }
        }

        // Special case for rainbow spawned gems. We skip to complete the sequence, and let the game know so it
        // knows to give up on a challenge token.
        public void NotifyRainbowSpawnedBombExploded(int ruid)
        {
            // Raises only the unblocked event. The element is not processed and no effect is
            // finished.
            if(RuidUnblockedEvent != null)
            {
                RuidUnblockedEvent(ruid);
            }
        }

        /// <summary>
        /// Runs when the stall timer fires while effects are still active. It logs each one, then
        /// force-finishes all of them.
        /// </summary>
        private void OnEffectsHung()
        {
            foreach (BaseEffect e in _active.Values)
            {
                Debug.LogFormat("[HUNG] {0}:{1}", e.GetType().Name, e.Element);
            }

            // Take a copy because we will mess with the collection while iterating.
            var values = new List<BaseEffect>(_active.Values);
            // Iterates a copy because FinishEffect removes entries from _active.
            foreach(var e in values)
            {
                FinishEffect(e);
            }
        }

        /// <summary>
        /// Shared flag that relic collectors set and clear through NotifyRelicBlocked and
        /// NotifyRelicUnblocked.
        /// </summary>
        public BoolToggle RelicExtractionBlocked
        {
            get; private set;
        }

        /// <summary>
        /// Creates a new GameObject carrying this component under the parent view's transform, then
        /// wires it up.
        /// </summary>
        public static EffectsView Create(Match3View parent)
        {
            EffectsView result = ObjectUtil.CreateObjectWithComponent<EffectsView>("EffectsView", parent.transform);
            result.Construct(parent);

            return result;
        }

        /// <summary>
        /// Parent has to be assigned first because State and Board read through it.
        /// </summary>
        private void Construct(Match3View parent)
        {
            Parent = parent;
            RelicExtractionBlocked = new BoolToggle(false);
            
            // init relics
            _relics = new List<RelicCollector>();
            // One collector is made for each relic in the model, paired by index with the dig
            // layer's relic view at the same position.
            if (State.Board.Model.ContainsRelics)
            {
                for(int i = 0; i < State.Model.Relics.Count; ++i)
                {
                    RelicCollector rc = ObjectUtil.CreateObjectWithComponent<RelicCollector>("Relic Collector " + i, transform);
                    rc.Initialize(this, Board.DigLayerView.Relics[i]);

                    _relics.Add(rc);
                }
            }
            _processingActions = false;
            _activeRelicExtractionCount = 0;
        }

        /// <summary>
        /// Disposes the relic collectors and any effects still running, then empties both
        /// collections. Effects are disposed here rather than returned to the factory.
        /// </summary>
        protected override void CustomDispose()
        {
            foreach(RelicCollector r in _relics)
            {
                r.Dispose();
            }
            foreach(BaseEffect e in _active.Values)
            {
                e.Dispose();
            }
            _relics.Clear();
            _active.Clear();
        }

        #endregion

        /// <summary>
        /// Starts effects for every element of every elemental action in the list; other action
        /// types are skipped. Each MatchAction pushes back the start of everything after it. For
        /// example, with the actions Match, Match, Bomb and a MatchDelay of d, the first match
        /// starts at 0, the second at d and the bomb at 2d.
        /// </summary>
        public void ProcessActionList(ActionList list, bool isDynamicMatch = false)
        {
            // Reads Actions[0], so the list must not be empty.
            Log.Show(Log.EFFECTS_VIEW_CHANNEL, ">> PROCESS : " + list.Actions[0].GetType().ToString());
            _processingActions = true;

            float matchDelay = Match3Data.Global.MatchDelay;
            float delay = 0;

            for (int index = 0; index < list.Actions.Count; ++index)
            {
                IAction action = list.Actions[index];

                if (action is ElementalAction)
                {
                    ElementalAction elementalAction = action as ElementalAction;
                    // IF we do not allow RuidExecution, this can ONLY be a Match Action.
                    for (int elementIndex = 0; elementIndex < elementalAction.ElementCount; ++elementIndex)
                    {
                        // All elements of one action share the same delay.
                        ProcessElement(elementalAction, elementalAction.Elements[elementIndex], delay);
                    }
                    // HACK - We need to track the match3.cs process matches
                    if (action is MatchAction)
                    {
                        delay += matchDelay;
                    }
                }
            }
            _processingActions = false;
        }

        /// <summary>
        /// Maps an element's action type to an effect class. Any type not listed here starts
        /// nothing.
        /// </summary>
        private void ProcessElement(ElementalAction action, ActionElement element, float delay)
        {
            switch (element.Action)
            {
                case ActionElement.ActionType.RemoveGemDestroy:
                case ActionElement.ActionType.RemoveGemAnnihilate:
                    {
                        StartEffect<GemDestroyEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RemoveGemCollapse:
                    {
                        StartEffect<GemCollapseEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RemoveGemCollectHud:
                    {
                        StartEffect<GemCollectHudEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RemoveGemCollectOneUp:
                    {
                        StartEffect<GemCollectOneUpEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RemoveGemCollectConsume:
                    {
                        StartEffect<GemCollectConsumeEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RemoveGemCollectWidget:
                    {
                        StartEffect<GemCollectWidgetEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.GemMatchSpawn:
                    {
                        StartEffect<GemMatchSpawnEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.GemTransform:
                    {
                        StartEffect<GemTransformationEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.BombBlast:
                    {
                        StartEffect<BombBlastEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.ExplodeStandard:
                    {
                        StartEffect<ExplodeStandardBombEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.ExplodeRainbow:
                    {
                        StartEffect<ExplodeRainbowBombEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RainbowSequence:
                    {
                        StartEffect<RainbowSequenceEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.WidgetTrigger:
                    {
                        StartEffect<WidgetTriggerEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.WidgetSpawnGem:
                    {
                        StartEffect<WidgetSpawnGemEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.Dig:
                    {
                        StartEffect<DigEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.BlockerFatigue:
                {
                        StartEffect<BlockerFatigueEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RainbowRemoveGemDestroy:
                {
                        StartEffect<RainbowGemDestroyEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RainbowRemoveGemCollectHud:
                {
                        StartEffect<RainbowGemCollectHudEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RainbowRemoveGemCollectWidget:
                {
                        StartEffect<RainbowGemCollectWidgetEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.RainbowTransformBomb:
                {
                        StartEffect<RainbowTransformBombEffect>(action, element, delay);
                        break;
                    }
                case ActionElement.ActionType.SpawnCoins:
                {
                        StartEffect<FinaleCoinEffect>(action, element, delay);
                        break;
                    }
                // Merge, MergeWithRainbow and both carpet types always start with zero delay,
                // whatever the accumulated delay is.
                case ActionElement.ActionType.Merge:
                {
                        // 'delay' is for syncronization, not hud processing
                        StartEffect<MergedNonRainbowBombEffect>(action, element, 0);
                        break;
                    }
                case ActionElement.ActionType.MergeWithRainbow:
                {
                        // 'delay' is for syncronization, not hud processing
                        StartEffect<MergedRainbowBombEffect>(action, element, 0);
                        break;
                    }
                case ActionElement.ActionType.SpreadCarpet:
                case ActionElement.ActionType.SwapSpreadCarpet:
                    {
                        StartEffect<CarpetSpawnEffect>(action, element, 0);
                        break;
                    }
                case ActionElement.ActionType.FinaleTransform:
                {
                        StartEffect<FinaleTransformEffect>(action, element, delay);
                        break;
                    }
            }
        }

        /// <summary>
        /// Same as UnblockEffect but takes the element directly, with no effect object involved.
        /// </summary>
        public void NotifyProcessElement(ActionElement element)
        {
            element.ProcessUnblocked(State.Board);
            if (RuidUnblockedEvent != null)
            {
                RuidUnblockedEvent(element.TargetRuid);
            }
    }

        /// <summary>
        /// Each pending extraction must be balanced by one NotifyRelicCollected, or
        /// CheckVisualsComplete stays false.
        /// </summary>
        public void NotifyRelicExtractionPending()
        {
            _activeRelicExtractionCount++;
        }
        public void NotifyRelicBlocked()
        {
            RelicExtractionBlocked.SetValue(true);
        }
        public void NotifyRelicUnblocked()
        {
            RelicExtractionBlocked.SetValue(false);
        }
        /// <summary>
        /// Decrements the pending count, drops the collector from the list and disposes it.
        /// </summary>
        public void NotifyRelicCollected(RelicCollector rc)
        {
            _activeRelicExtractionCount--;
            _relics.Remove(rc);
            rc.Dispose();
        }

        /// <summary>
        /// True only when no effect is active and no relic extraction is pending.
        /// </summary>
        public bool CheckVisualsComplete()
        {
            return _active.Count == 0 && _activeRelicExtractionCount == 0;
        }
    }
}

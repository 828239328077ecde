/*
 * Moves an uncovered relic from the board to the relic goal in the HUD in two timed stages. When
 * the relic's uncovered event fires, the collector registers a pending extraction with the parent
 * and waits while the parent's extraction-blocked toggle is true. Extraction reparents the relic
 * under this object and eases it to a set z and an upright rotation. After a hold time, collection
 * eases it to the goal while scaling it, and the goal and parent are notified at the end. Dispose
 * unhooks the relic and disposes its view once.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class RelicCollector : MonoBehaviour
    {
        public delegate void CompletionHandler(RelicCollector relic);

        private BoolToggle _startExtraction = new BoolToggle(false);
        private TransformEasingToggle _extractionPosition;
        private TransformEasingToggle _extractionRotation;
        protected ActionToggle _extractionDone;

        private BoolToggle _startCollection = new BoolToggle(false);
        private TransformEasingToggle _collectionPosition;
        private TransformEasingToggle _collectionScale;
        protected ActionToggle _collectionDone;

        protected bool _isDisposed = false;

        public EffectsView Parent { get; private set; }
        public BoardView Board { get { return Parent.Parent.Board; } }
        public HudGoalView GoalView { get; private set; }
        public RelicElementView Relic { get; private set; }

        ~RelicCollector()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_isDisposed == true)
            {
                return;
            }

            _isDisposed = true;
            Parent = null;
            GoalView = null;

            // Unsubscribing is needed only when the relic was never uncovered, since OnUncovered
            // removes its own handler.
            if (Relic != null && Relic.Relic != null)
            {
                Relic.Relic.UncoveredEvent -= OnUncovered;
            }

            if (Relic != null)
            {
                Relic.Dispose(); 
            }

            Relic = null;
        }

        public void Initialize(EffectsView parent, RelicElementView relic)
        {
            Parent = parent;
            Relic = relic;
            Relic.Relic.UncoveredEvent += OnUncovered;
        }

        protected void OnUncovered(RelicElement relic)
        {
            Relic.Relic.UncoveredEvent -= OnUncovered;
            Parent.NotifyRelicExtractionPending();

            if (Parent.RelicExtractionBlocked == true)
            {
                // Waits for the toggle to change; OnBlockingChanged ignores any change to true.
                Parent.RelicExtractionBlocked.ChangedEvent += OnBlockingChanged;
            }
            else
            {
                BeginExtraction();
            } 
        }

        protected void OnBlockingChanged(Toggle isBlocked)
        {
            if (isBlocked == false)
            {
                Parent.RelicExtractionBlocked.ChangedEvent -= OnBlockingChanged;
                BeginExtraction();
            }
        }

        protected void BeginExtraction()
        {
            Parent.NotifyRelicBlocked();
            // The HUD counts the relic as collected at the start of extraction, well before
            // OnCollected credits the goal view.
            Parent.State.Board.Hud.NotifyCollected(Match3.GoalType.CollectRelics, 1);

            // Reset so that setting it true once both easings exist starts them together.
            _startExtraction.SetValue(false);

            transform.SetParent(Parent.transform);
            transform.position = Relic.transform.position;

            // The relic becomes a child at local zero, so easing this transform carries the relic
            // with it.
            Relic.transform.SetParent(this.transform);
            Relic.transform.localPosition = Vector3.zero;

            gameObject.SetActive(true);
            GoalView = Parent.Parent.Hud.GoalByType[Match3.GoalType.CollectRelics];
            
            Relic.TriggerExtract();

            _extractionPosition = new TransformEasingToggle(transform, Match3Data.Global.RelicExtractionTime, Match3Data.Global.RelicExtractionEasing, _startExtraction);
            Vector3 pos = new Vector3(Relic.transform.position.x, Relic.transform.position.y, Match3Data.Global.RelicExtractionZ);
            _extractionPosition.EaseWorldPosition(pos);

            _extractionRotation = new TransformEasingToggle(Relic.transform, Match3Data.Global.RelicExtractionTime, Match3Data.Global.RelicExtractionEasing, _startExtraction);
            _extractionRotation.EaseWorldRotation(Quaternion.Euler(0f, 0f, 0f));

            // OnExtracted fires only after both the position and the rotation easings finish.
            _extractionDone = new ActionToggle(OnExtracted, _extractionPosition, _extractionRotation);
            _startExtraction.SetValue(true);
        }

        protected void OnExtracted(Action completion)
        {
            completion.Invoke();

            Updater.ExecuteDelayed(StartCollection, Match3Data.Global.RelicHoldTime);
        }

        protected void StartCollection()
        {
            // The parent is told the relic no longer blocks only when collection starts, after the
            // hold.
            Parent.NotifyRelicUnblocked();
            Relic.TriggerCollect();

            _collectionPosition = new TransformEasingToggle(transform, Match3Data.Global.RelicCollectTime, Match3Data.Global.RelicCollectionEasing, _startCollection);

            // Divides the goal's gem scale by the board scale and by the relic's height, so
            // GemScale 1, BoardScale 2 and Height 2 give 0.25.
            float scale = GoalView.GemScale / Board.Layout.BoardScale / Relic.Relic.Data.Height;
            Vector3 goal = GoalView.CollectionWorldPosition;
            // The target is raised by half the scaled size, which is 0.125 in that example.
            goal.y = goal.y + (0.5f * scale);
            _collectionPosition.EaseWorldPosition(goal);

            // Scale eases on the code anchor, while position eases on this transform.
            _collectionScale = new TransformEasingToggle(Relic.CodeAnchor.transform, Match3Data.Global.RelicCollectTime, Match3Data.Global.RelicCollectionEasing, _startCollection);
            _collectionScale.EaseScale(new Vector3(scale, scale, scale));

            _collectionDone = new ActionToggle(OnCollected, _collectionPosition, _collectionScale);
            _startCollection.SetValue(true);
        }

        protected void OnCollected(Action completion)
        {
            completion.Invoke();

            GoalView.NotifyCollected();
            Parent.NotifyRelicCollected(this);
        }
    }
}

/*
 * Queues handlers that ask for an emit and serves them first in, first out, at most one per frame,
 * only while the cell below is not marked in the element's state.
 */
using System.Collections.Generic;
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class EmitterView : BaseCellView
    {
        public interface IEmitterHandler
        {
            void HandleEmit(EmitterView view);
        }

        Queue<IEmitterHandler> _queue;

        private CellCoord _emitLocation;

        public EmitterView() { }

        protected override void InternalDispose()
        {
            _queue.Clear();
            _queue = null;
        }

        protected override void InternalFactoryInitialize()
        {
            _queue = new Queue<IEmitterHandler>();
            // The emit target is the cell directly below this cell's coordinate.
            _emitLocation = Coord.CoordInDirection(Match3.Direction.Down);
        }

        public void RequestEmit(IEmitterHandler emitHandler)
        {
            _queue.Enqueue(emitHandler);
        }

        /// <summary>
        /// _queue is null before factory initialize and after dispose, so Update does nothing then;
        /// a marked target cell keeps the queue waiting.
        /// </summary>
        public void Update()
        {
            if (_queue != null && _queue.Count > 0 && !Element.State.IsMarked(_emitLocation))
            {
                IEmitterHandler pop = _queue.Dequeue();
                pop.HandleEmit(this);
            }
        }
    }
}

/*
 * Base for cell visuals. The factory calls FactoryInitialize to bind the board and cell element,
 * cache the Animator, then run the subclass hook. Dispose runs the subclass cleanup and then drops
 * the element.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Visual for a normal cell.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public abstract class BaseCellView : MonoBehaviour
    {
        // Variables --------------------------------------------------------------------------

        protected bool _disposed;

        // Properties -------------------------------------------------------------------------

        public BoardView Board { get; private set; }
        /// <summary>
        /// Reads through Board.Parent, so it is valid only after FactoryInitialize has set Board.
        /// </summary>
        public Match3State State { get { return this.Board.Parent.State; } }
        public GemLayerView GemLayer { get { return this.Board.GemLayerView; } }
        public DigLayerView DigLayer { get { return this.Board.DigLayerView; } }
        public CellElement Element { get; private set; }
        public int Row { get { return Element.Row; } }
        public int Col { get { return Element.Col; } }
        public CellCoord Coord { get { return Element.Coord; } }
        protected Animator Animator { get; private set; }

        // Methods ----------------------------------------------------------------------------

        public void Dispose()
        {
            if (!this._disposed)
            {
                this.InternalDispose();
                // The element is cleared only after InternalDispose, so subclass cleanup can still
                // read Row, Col and Coord.
                this.Element = null;
            }
        }

        public void FactoryInitialize(BoardView view, CellElement state)
        {
            this.Board = view;
            this.Element = state;
            // RequireComponent guarantees an Animator on this object.
            this.Animator = this.GetComponent<Animator>();
            // The hook runs last so subclasses can use Board, Element and Animator.
            this.InternalFactoryInitialize();
        }

        protected abstract void InternalDispose();
        protected abstract void InternalFactoryInitialize();
    }
}

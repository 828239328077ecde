/*
 * Base for pooled board element views. The factory binds a view to a BoardView and a BoardElement
 * on creation and unbinds it on return. Derived classes hook in through InternalFactoryCreation
 * and InternalFactoryReturn. State, Model, Layout and Ruid all read through those two references,
 * so they work only while the view is bound.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public abstract class BaseElementView : DisposableBehaviour
    {
        public BoardView View
        {
            get;
            private set;
        }
        public BoardState State
        {
            get
            {
                return View.State;
            }
        }
        public BoardModel Model
        {
            get
            {
                return View.State.Model;
            }
        }
        public Layout Layout
        {
            get
            {
                return View.Layout;
            }
        }
        public BoardElement Element
        {
            get;
            private set;
        }

        public int Ruid
        {
            get
            {
                return Element.Ruid;
            }
        }

        /// <summary>
        /// Runs at most once, guarded by Disposed. CustomDispose runs before the references are
        /// cleared so it can still use them.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                CustomDispose();
                View = null;
                Element = null;
                Disposed = true;
            }
        }

        /// <summary>
        /// Both references are set before InternalFactoryCreation runs, so overrides can read
        /// Element, State and Ruid.
        /// </summary>
        public void FactoryInitialize(BoardView view, BoardElement element)
        {
            View = view;
            Element = element;

            InternalFactoryCreation();
        }
        /// <summary>
        /// The derived hook runs while View and Element are still set; they are cleared afterward.
        /// </summary>
        public void FactoryReturn()
        {
            InternalFactoryReturn();

            View = null;
            Element = null;
        }

        protected abstract void InternalFactoryCreation();
        protected virtual void InternalFactoryReturn() { }
    }
}

/*
 * Holds the dig-layer views of a board: per-cell grids of dig views and optional carpet views,
 * plus a flat array of relic views. Initialize sizes the grids from the board model and must run
 * before AddDig or BindRelics, which fill them through the root factory. The state and model
 * getters go through Parent, so CustomDispose releases every view first and clears Parent last.
 */
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class DigLayerView : DisposableBehaviour
    {
        private BoardView Parent { get; set; }
        /// <summary>
        /// These getters walk Parent.Parent on every access and so fail once Parent is null.
        /// </summary>
        private Layout Layout { get { return Parent.Parent.Layout; } }
        private BoardState State { get { return Parent.Parent.State.Board; } }
        private BoardModel Board { get { return Parent.Parent.State.Model; } }

        public GameObject[,] Anchors { get; private set; }
        public Vector3[,] AnchorsWorldCoords { get; private set; }
        public DigElementView[,] Digs { get; private set; }
        public CarpetView[,] Carpets { get; private set; }
        public RelicElementView[] Relics { get; private set; }

        public DigLayerView() { }

        public void Initialize(BoardView parent)
        {
            Parent = parent;
            Anchors = new GameObject[Board.Rows, Board.Columns];
            AnchorsWorldCoords = new Vector3[Board.Rows, Board.Columns];
            Digs = new DigElementView[Board.Rows, Board.Columns];

            // Carpets stays null when the model has carpets turned off; AddDig checks the same
            // flag and CustomDispose checks for null.
            if (State.Model.UseCarpet)
                Carpets = new CarpetView[Board.Rows, Board.Columns];
        }

        protected override void CustomDispose()
        {
            if (Relics != null)
            {
                foreach (var relic in Relics)
                {
                    relic.Dispose();
                }

                Relics = null;
            }

            // Each cell's dig and carpet slot is disposed and nulled in one pass; empty cells are
            // skipped.
            for (int row = 0; row < State.Rows; row++)
            {
                for (int col = 0; col < State.Columns; col++)
                {
                    if (Digs[row, col] != null)
                    {
                        Digs[row, col].Dispose();
                        Digs[row, col] = null;
                    }

                    if (Carpets != null && Carpets[row, col] != null)
                    {
                        Carpets[row, col].Dispose();
                        Carpets[row, col] = null;
                    }
                }
            }

            // DO LAST:
            Parent = null;
        }

        /// <summary>
        /// Builds the dig view for one cell from State.Digs and, with carpets on, a carpet view
        /// from State.Carpets, both parented under this layer.
        /// </summary>
        public void AddDig(int row, int col)
        {
            Digs[row, col] = Parent.Parent.Factory.CreateDigElementView(Parent, State.Digs[row, col], transform);

            if (State.Model.UseCarpet)
                Carpets[row, col] = Parent.Parent.Factory.CreateCarpetView(Parent, State.Carpets[row, col], transform);
        }

        /// <summary>
        /// One relic view per state relic, in the same order; with no relics Relics is null, which
        /// CustomDispose treats as nothing to release.
        /// </summary>
        public void BindRelics()
        {
            if (!Board.ContainsRelics)
            {
                Relics = null;
                return ;
            }

            Relics = new RelicElementView[State.Relics.Length];
            for (int i = 0; i < State.Relics.Length; i++)
            {
                RelicElementView view = Parent.Parent.Factory.CreateRelic(Parent, State.Relics[i], transform);

                Relics[i] = view;
            }
        }
    }
}

/*
 * Draws a carpet cell as a covered tile whose borders and corners depend on which of its eight
 * neighbours are also covered. UpdateVisual works out the neighbour flags and switches a fixed set
 * of fill and border pieces on or off. When a cell becomes covered, it redraws itself, fires an
 * animator trigger and then redraws its covered neighbours so their shared edges join up.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class CarpetView : BaseElementView
    {
        public Animator Animator
        {
            get; private set;
        }

        public CarpetElement Carpet
        {
            get
            {
                return Element as CarpetElement;
            }
        }

        /// <summary>
        /// Fill pieces: one centre, four sides and four corners.
        /// </summary>
        public GameObject NB_Center;
        public GameObject NB_NW;
        public GameObject NB_N;
        public GameObject NB_NE;
        public GameObject NB_W;
        public GameObject NB_E;
        public GameObject NB_SW;
        public GameObject NB_S;
        public GameObject NB_SE;

        /// <summary>
        /// Border pieces: straight edges on each side, plus several variants for each corner.
        /// </summary>
        public GameObject B_NW_HORZ;
        public GameObject B_NW_HORZ_OUTER;
        public GameObject B_NW_INNER;
        public GameObject B_NW_OUTER;
        public GameObject B_NW_VERT;
        public GameObject B_NW_VERT_OUTER;
        public GameObject B_N_HORZ;
        public GameObject B_NE_HORZ;
        public GameObject B_NE_HORZ_OUTER;
        public GameObject B_NE_INNER;
        public GameObject B_NE_OUTER;
        public GameObject B_NE_VERT;
        public GameObject B_NE_VERT_OUTER;
        public GameObject B_W_VERT;
        public GameObject B_E_VERT;
        public GameObject B_SW_HORZ;
        public GameObject B_SW_HORZ_OUTER;
        public GameObject B_SW_INNER;
        public GameObject B_SW_OUTER;
        public GameObject B_SW_VERT;
        public GameObject B_SW_VERT_OUTER;
        public GameObject B_S_HORZ;
        public GameObject B_SE_HORZ;
        public GameObject B_SE_HORZ_OUTER;
        public GameObject B_SE_INNER;
        public GameObject B_SE_OUTER;
        public GameObject B_SE_VERT;
        public GameObject B_SE_VERT_OUTER;

        private static int BOOL_STARTS_ACTIVE = Animator.StringToHash("StartsActive"); // whether it starts covered
        private static int TRIGGER_ACTIVATED = Animator.StringToHash("Activated");
        private static int SPAWN_NORTH = Animator.StringToHash("SpawnNorth"); // cover a hole that was uncovered via the upper gem being an exploded bomb
        private static int SPAWN_SOUTH = Animator.StringToHash("SpawnSouth"); // " lower gem being an exploded bomb
        private static int SPAWN_EAST = Animator.StringToHash("SpawnEast"); // " rightward gem being an exploded bomb
        private static int SPAWN_WEST = Animator.StringToHash("SpawnWest"); // " leftward gem being an exploded bomb

        private bool _NW;
        private bool _N;
        private bool _NE;
        private bool _W;
        private bool _C;
        private bool _E;
        private bool _SW;
        private bool _S;
        private bool _SE;

        /// <summary>
        /// Number of covered neighbours. UpdateVisual resets it to 0, then CheckNeighbor adds one
        /// for each covered neighbour.
        /// </summary>
        private int _neighbors = -1; // count of neighbors

        public CarpetView() : base()
        {
        }

        protected override void CustomDispose()
        {
            Animator = null;
        }

        protected override void InternalFactoryCreation()
        {
            Animator = GetComponent<Animator>();

            // The trigger fires only when the carpet starts covered; UpdateVisual below does
            // nothing when it is uncovered.
            if (Carpet.Covered)
            {
                Animator.SetTrigger(BOOL_STARTS_ACTIVE);
            }

            UpdateVisual();
        }

        /// <summary>
        /// Order matters here. This tile is redrawn first, then the covered neighbours, so each of
        /// them sees this cell as covered.
        /// </summary>
        public void VisuallyCover()
        {
            UpdateVisual();
            Animator.SetTrigger(TRIGGER_ACTIVATED);
            UpdateNeighbors();
        }

        public void VisuallyCoverViaBombSwap(Match3.Direction dir)
        {
            UpdateVisual();

            // Only Up, Down, Right and Left map to a spawn trigger; any other direction fires none
            // but still redraws.
            switch(dir) 
            {
                case (Match3.Direction.Up):
                {
                    Animator.SetTrigger(SPAWN_NORTH);
                    break;
                }

                case (Match3.Direction.Down):
                {
                    Animator.SetTrigger(SPAWN_SOUTH);
                    break;
                }

                case (Match3.Direction.Right):
                {
                    Animator.SetTrigger(SPAWN_EAST);
                    break;
                }

                case (Match3.Direction.Left):
                {
                    Animator.SetTrigger(SPAWN_WEST);
                    break;
                }
            }
            
            UpdateNeighbors();
        }

        public void UpdateVisual()
        {
            // An uncovered carpet keeps whatever pieces it last had.
            if (!Carpet.IsCovered)
            {
                return;
            }
            _neighbors = 0;

            // Row -1 is treated as north and column -1 as west.
            _NW = CheckNeighbor(-1, -1);
            _N = CheckNeighbor(-1, 0);
            _NE = CheckNeighbor(-1, 1);
            _W = CheckNeighbor(0, -1);
            _C = Carpet.IsCovered;
            _E = CheckNeighbor(0, 1);
            _SW = CheckNeighbor(1, -1);
            _S = CheckNeighbor(1, 0);
            _SE = CheckNeighbor(1, 1);

            // A side that has a covered neighbour gets a fill piece; a side without one gets a
            // straight border.
            NB_Center.SetActive(_C);
            NB_N.SetActive(_N);
            NB_S.SetActive(_S);
            NB_E.SetActive(_E);
            NB_W.SetActive(_W);

            B_N_HORZ.SetActive(!_N);
            B_S_HORZ.SetActive(!_S);
            B_E_VERT.SetActive(!_E);
            B_W_VERT.SetActive(!_W);

            // A corner fill appears only when both sides next to that corner are covered.
            NB_NW.SetActive(_N && _W);
            NB_NE.SetActive(_N && _E);
            NB_SW.SetActive(_S && _W);
            NB_SE.SetActive(_S && _E);

            // The INNER corner piece appears when neither side next to the corner is covered; the
            // diagonal is not checked.
            B_NW_INNER.SetActive(!_N && !_W);
            B_NE_INNER.SetActive(!_N && !_E);
            B_SW_INNER.SetActive(!_S && !_W);
            B_SE_INNER.SetActive(!_S && !_E);

            // With only the horizontal neighbour covered, the diagonal picks the variant. For
            // example, at (3,3) with (3,2) covered, (2,3) uncovered and (2,2) uncovered, B_NW_HORZ
            // is shown; if (2,2) were covered, B_NW_HORZ_OUTER would be shown instead.
            B_NW_HORZ.SetActive(!_N && _W && !_NW);
            B_NE_HORZ.SetActive(!_N && _E && !_NE);
            B_SW_HORZ.SetActive(!_S && _W && !_SW);
            B_SE_HORZ.SetActive(!_S && _E && !_SE);

            B_NW_HORZ_OUTER.SetActive(!_N && _W && _NW);
            B_NE_HORZ_OUTER.SetActive(!_N && _E && _NE);
            B_SW_HORZ_OUTER.SetActive(!_S && _W && _SW);
            B_SE_HORZ_OUTER.SetActive(!_S && _E && _SE);

            // The same choice applies when only the vertical neighbour is covered.
            B_NW_VERT.SetActive(_N && !_W && !_NW);
            B_NE_VERT.SetActive(_N && !_E && !_NE);
            B_SW_VERT.SetActive(_S && !_W && !_SW);
            B_SE_VERT.SetActive(_S && !_E && !_SE);

            B_NW_VERT_OUTER.SetActive(_N && !_W && _NW);
            B_NE_VERT_OUTER.SetActive(_N && !_E && _NE);
            B_SW_VERT_OUTER.SetActive(_S && !_W && _SW);
            B_SE_VERT_OUTER.SetActive(_S && !_E && _SE);

            // When both sides are covered but the diagonal is not, an OUTER notch piece fills the
            // gap.
            B_NW_OUTER.SetActive(_N && _W && !_NW);
            B_NE_OUTER.SetActive(_N && _E && !_NE);
            B_SW_OUTER.SetActive(_S && _W && !_SW);
            B_SE_OUTER.SetActive(_S && _E && !_SE);
        }

        private bool CheckNeighbor(int dRow, int dCol)
        {
            int row = Carpet.Row + dRow;
            int col = Carpet.Col + dCol;
            // IsOnBoard is checked first, so the array lookups stay inside the board.
            if (State.IsOnBoard(row, col) && State.Cells[row, col].IsContainer && State.Carpets[row, col].IsCovered)
            {
                _neighbors++;
                return true;
            }
            return false;
        }

        private void UpdateNeighbors()
        {
            UpdateNeighbor(-1, -1);
            UpdateNeighbor(-1, 0);
            UpdateNeighbor(-1, 1);
            UpdateNeighbor(0, -1);
            UpdateNeighbor(0, 1);
            UpdateNeighbor(1, -1);
            UpdateNeighbor(1, 0);
            UpdateNeighbor(1, 1);
        }

        /// <summary>
        /// Only covered container neighbours are redrawn. Their UpdateVisual does not update
        /// neighbours in turn, so the redraw goes no further than one cell.
        /// </summary>
        private void UpdateNeighbor(int dRow, int dCol)
        {
            int row = Carpet.Row + dRow;
            int col = Carpet.Col + dCol;
            if (State.IsOnBoard(row, col) && State.Cells[row,col].IsContainer && State.Carpets[row,col].IsCovered)
            {
                View.DigLayerView.Carpets[row, col].UpdateVisual();
            }
        }
    }
}

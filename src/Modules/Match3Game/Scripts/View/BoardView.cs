/*
 * Builds the board scene under BoardAnchor. First come a cell view per grid position, with dig
 * entries for container cells, then the gem layer and relic binding. After that it adds frame
 * corners and edges, then one view per widget, and finally the layout scale. Frame pieces come
 * from CheckFrame, which treats off-board and non-container positions as solid and outlines the
 * open container cells. All views come from Parent.Factory, so the factory must exist before
 * Create or Build runs. CustomDispose tears down the layers and widgets and then drops Parent.
 */
using static Quavinix.MatchThreeGame.Match3;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Manages the display of the board. The board is composed of:
    /// 
    ///     - frame
    ///     - dig layer
    ///     - gem layer
    /// </summary>
    public class BoardView : DisposableBehaviour
    {
        // Anchors -------------------------------------------------------------------

        private GameObject _landscapeAnchor;
        /// <summary>
        /// Edge and corner anchors are children of the "Frame" anchor.
        /// </summary>
        private GameObject _edgesAnchor;
        private GameObject _cornersAnchor;
        private GameObject _cellsAnchor;
        private GameObject _widgetsAnchor;

        public Match3View Parent { get; private set; }
        public BoardState State { get { return this.Parent.State.Board; } }
        public Layout Layout { get { return this.Parent.Layout; } }
        public BoardModel Board { get { return this.Parent.State.Model; } }
        /// <summary>
        /// Root of everything Build creates. It is made once in Construct, and Build empties it
        /// before rebuilding.
        /// </summary>
        public GameObject BoardAnchor { get; private set; }
        /// <summary>
        /// Indexed [row, col] like State.Cells and sized from the board model.
        /// </summary>
        public BaseCellView[,] CellObjects { get; private set; }
        public GemLayerView GemLayerView { get; private set; }
        public DigLayerView DigLayerView { get; private set; }
        /// <summary>
        /// Keyed by each widget's Ruid. Build uses Add, so two widgets with the same Ruid would
        /// throw.
        /// </summary>
        public Dictionary<int, WidgetView> WidgetsByRuid { get; private set; }

        // Public Methods ---------------------------------------------------------------------


        public static BoardView Create(Match3View parent)
        {
            var inst = ObjectUtil.CreateObjectWithComponent<BoardView>("BoardView", parent.transform);
            inst.Construct(parent);
            return inst;
        }

        private void Construct(Match3View parent)
        {
            this.Parent = parent;
            // BoardAnchor is created before Build because Build clears and fills it.
            this.BoardAnchor = ObjectUtil.CreateEmptyObject("BoardAnchor", this.transform);
            this.Build();
        }

        protected override void CustomDispose()
        {
            // The layers are disposed before Parent is cleared, since their cleanup may still
            // reach the board.
            this.GemLayerView.Dispose();
            this.DigLayerView.Dispose();

            foreach (var widget in this.WidgetsByRuid.Values)
            {
                widget.Dispose();
            }
            this.WidgetsByRuid.Clear();

            // After this, State, Layout and Board throw, because they read through Parent.
            this.Parent = null;
        }

        public void Build()
        {
            // Removes the previous build's objects so Build can run more than once.
            ObjectUtil.DestroyAllChildren(this.BoardAnchor.transform, false);

            // Frame ----------------------------------------
            this.BoardAnchor.transform.localPosition = Parent.Layout.BoardPosition;
            this._landscapeAnchor = ObjectUtil.CreateEmptyObject("Frame", this.BoardAnchor.transform);
            this._widgetsAnchor = ObjectUtil.CreateEmptyObject("Widgets", this.BoardAnchor.transform);
            this._edgesAnchor = ObjectUtil.CreateEmptyObject("Edges", this._landscapeAnchor.transform);
            this._cornersAnchor = ObjectUtil.CreateEmptyObject("Corners", this._landscapeAnchor.transform);

            // Cells ---------------------------------------
            this._cellsAnchor = ObjectUtil.CreateEmptyObject("Cells", this.BoardAnchor.transform);
            this.CellObjects = new BaseCellView[this.Board.Rows, this.Board.Columns];

            // The dig layer must exist before the cell loop because container cells register
            // through AddDig during it.
            this.DigLayerView = ObjectUtil.CreateObjectWithComponent<DigLayerView>("DigLayerView", this.BoardAnchor.transform);
            this.DigLayerView.Initialize(this);

            for (int row = 0; row < Board.Rows; ++row)
            {
                for (int col = 0; col < Board.Columns; ++col)
                {
                    // Create cell state
                    CellElement state = this.State.Cells[row, col];
                    // Each cell view is made by the factory at its grid position under the "Cells"
                    // anchor.
                    BaseCellView view = this.Parent.Factory.CreateCellObject(this, state, row, col, this._cellsAnchor.transform);
                    this.CellObjects[row, col] = view;

                    if (state.IsContainer)
                    {
                        this.DigLayerView.AddDig(row, col);
                    }
                }
            }

            // The gem layer is created after every cell view and dig entry exists. Relics are
            // bound to the dig layer just after.
            this.GemLayerView = ObjectUtil.CreateObjectWithComponent<GemLayerView>("GemLayerView", this.BoardAnchor.transform);
            this.GemLayerView.Initialize(this);

            // bind any relics...
            this.DigLayerView.BindRelics();


            // Frame ----------------------------------------
            for (int row = 0; row <= this.Board.Rows; ++row)
            {
                // Both loops run one past the last row and column. That way the bottom and right
                // borders, whose extra positions are off-board and therefore solid, also get their
                // corners and edges.
                for (int col = 0; col <= this.Board.Columns; ++col)
                {
                    this.CheckFrame(row, col);
                }
            }


            // Widgets ---------------------------------------
            this.WidgetsByRuid = new Dictionary<int, WidgetView>();
            // One view per widget in state order, parented under the "Widgets" anchor.
            for (int i = 0; i < this.State.Widgets.Length; ++i)
            {
                WidgetView widget = this.Parent.Factory.CreateWidgetView(this, this.State.Widgets[i], this._widgetsAnchor.transform);
                this.WidgetsByRuid.Add(widget.Widget.Ruid, widget);
            }
            // The scale is applied once everything is built. Gem layer world anchors are
            // initialized last, after that scale.
            BoardAnchor.transform.localScale = this.Parent.Layout.BoardScaleVector;
            this.GemLayerView.InitializeWorldAnchors();
        }

        /// <summary>
        /// Gets the widget by the given gem color.
        /// </summary>
        public WidgetView FindWidgetByColor(int color)
        {
            // Linear search that returns the first widget whose collection gem colour, cast to
            // int, equals the argument, or null if none does.
            foreach (WidgetView mgt in this.WidgetsByRuid.Values)
            {
                if ((int)mgt.Widget.CollectionGem.Color == color)
                {
                    return mgt;
                }
            }

            return null;
        }

        private void CheckFrame(int row, int col)
        {
            // mid, left, up and upLeft are the four cells meeting at the top-left corner of (row,
            // col). The other neighbours shape the edges.
            bool mid = this.CheckSolid(row, col);
            bool up = this.CheckSolid(row - 1, col);
            bool left = this.CheckSolid(row, col - 1);
            bool down = this.CheckSolid(row + 1, col);
            bool right = this.CheckSolid(row, col + 1);
            bool upLeft = this.CheckSolid(row - 1, col - 1);
            bool upRight = this.CheckSolid(row - 1, col + 1);
            bool downLeft = this.CheckSolid(row + 1, col - 1);
            bool downRight = this.CheckSolid(row + 1, col + 1);

            // corner pieces first
            if (mid && left && upLeft && !up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Outer, Rotation.None, this._cornersAnchor.transform);
            }
            else if (mid && left && !upLeft && up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Outer, Rotation.Rot90, this._cornersAnchor.transform);
            }
            else if (mid && !left && upLeft && up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Outer, Rotation.Rot180, this._cornersAnchor.transform);
            }
            else if (!mid && left && upLeft && up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Outer, Rotation.Rot270, this._cornersAnchor.transform);
            }
            else if (!mid && left && !upLeft && !up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Inner, Rotation.None, this._cornersAnchor.transform);
            }
            else if (mid && !left && !upLeft && !up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Inner, Rotation.Rot90, this._cornersAnchor.transform);
            }
            else if (!mid && !left && !upLeft && up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Inner, Rotation.Rot180, this._cornersAnchor.transform);
            }
            else if (!mid && !left && upLeft && !up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Inner, Rotation.Rot270, this._cornersAnchor.transform);
            }
            else if (!mid && left && !upLeft && up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Diagonal, Rotation.None, this._cornersAnchor.transform);
            }
            else if (mid && !left && upLeft && !up)
            {
                Parent.Factory.CreateBoardCornerFrame(row, col, FrameCornerType.Diagonal, Rotation.Rot90, this._cornersAnchor.transform);
            }

            // Edges are drawn only from open cells, one for each solid side.
            if (!mid)
            {
                if (down)
                {
                    // For the bottom edge, downLeft is the start and downRight the end. Both open
                    // gives Truncated, and only one open truncates that end. For example, downLeft
                    // solid and downRight open gives TruncatedEnd.
                    FrameEdgeType type = FrameEdgeType.Full;
                    if (!downLeft && !downRight) { type = FrameEdgeType.Truncated; }
                    else if (!downLeft) { type = FrameEdgeType.TruncatedStart; }
                    else if (!downRight) { type = FrameEdgeType.TruncatedEnd; }

                    Parent.Factory.CreateBoardEdgeFrame(row, col, type, Rotation.None, _edgesAnchor.transform);
                }

                if (right)
                {
                    // For the right edge, downRight is the start and upRight the end.
                    FrameEdgeType type = FrameEdgeType.Full;
                    if (!upRight && !downRight) { type = FrameEdgeType.Truncated; }
                    else if (!downRight) { type = FrameEdgeType.TruncatedStart; }
                    else if (!upRight) { type = FrameEdgeType.TruncatedEnd; }

                    Parent.Factory.CreateBoardEdgeFrame(row, col, type, Rotation.Rot90, _edgesAnchor.transform);
                }

                if (up)
                {
                    // For the top edge, upRight is the start and upLeft the end.
                    FrameEdgeType type = FrameEdgeType.Full;
                    if (!upLeft && !upRight) { type = FrameEdgeType.Truncated; }
                    else if (!upRight) { type = FrameEdgeType.TruncatedStart; }
                    else if (!upLeft) { type = FrameEdgeType.TruncatedEnd; }

                    Parent.Factory.CreateBoardEdgeFrame(row, col, type, Rotation.Rot180, _edgesAnchor.transform);
                }

                if (left)
                {
                    // For the left edge, upLeft is the start and downLeft the end.
                    FrameEdgeType type = FrameEdgeType.Full;
                    if (!upLeft && !downLeft) { type = FrameEdgeType.Truncated; }
                    else if (!upLeft) { type = FrameEdgeType.TruncatedStart; }
                    else if (!downLeft) { type = FrameEdgeType.TruncatedEnd; }

                    Parent.Factory.CreateBoardEdgeFrame(row, col, type, Rotation.Rot270, _edgesAnchor.transform);
                }
            }
        }

        /// <summary>
        /// Returns true if the given cell is outside the board or is not a container.
        /// </summary>
        private bool CheckSolid(int row, int col)
        {
            // Off-board positions count as solid, so the board's outer border is framed like any
            // wall.
            if (row < 0 || col < 0 || row >= Board.Rows || col >= Board.Columns)
            {
                return true;
            }
            // Container cells are the open playable ones; every other cell counts as solid.
            return (this.State.Cells[row, col].IsContainer) ? false : true;
        }

        /// <summary>
        /// This function is only invoked in developer builds. It's
        /// used to validate the gems on the board after an assignment 
        /// of gems from official game data
        /// </summary>
        public void DevOnlyVerifyBoard()
        {
            // Logs a warning for each gem whose parent is not the gem layer anchor at its row and
            // column, and for each gem already pending destruction. It only logs and changes
            // nothing.
            Debug.Log("*** Verify Board ***");
            foreach (GemView gem in this.GemLayerView.GemsByRuid.Values)
            {
                GemElement state = gem.Gem;
                if (gem.transform.parent != this.GemLayerView.Anchors[state.Row, state.Col].transform)
                {
                    Debug.LogWarningFormat("Gem location mismatch [{0},{1}]", state.Row, state.Col);
                }

                if (gem.Gem.IsPendingDestruction)
                {
                    Debug.LogWarningFormat("Gem pending destruction mismatch [{0},{1}]", state.Row, state.Col);
                }
            }
            
            DigElementView[,] digs = this.DigLayerView.Digs;
            int rows = digs.GetLength(0);
            int cols = digs.GetLength(1);
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    DigElementView dig = digs[row, col];
                }
            }
            
            Debug.Log("*** [END] Verify Board ***");
        }
    }
}

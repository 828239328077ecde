/*
 * Holds the whole live board: a grid of cells with optional dig and carpet layers, plus relics,
 * widgets, the HUD and lookups of emitter, consumer, relic and widget elements by Ruid. The
 * constructor builds every cell first and then places gems. It defers random-startup gems until
 * every fixed gem has written its color into ColorGrid, so their colors can avoid three-in-a-row.
 * UpdateSimulation drives one frame and returns the phase to Static once nothing is moving,
 * pending destruction or locked. UpdateConnectivity turns cell connectability into per-cell fall
 * bits, using the shared Marked scratch grid, and CopyData mirrors another board of the same size
 * into this one.
 */
namespace Quavinix.MatchThreeGame
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class BoardState : DisposableObject
    {
        public enum StatePhase
        {
            NotRunning,
            Static,
            Dynamic,
            UpdateConnectivity
        }

        public event Action<StatePhase, StatePhase> PhaseChangedEvent;
        public event Action<MoveResult> DynamicMatchEvent;
        public event Action<CellElement> ConsumptionEvent;

        public BoardModel Model { get; private set; }
        public Match3.Difficulty Difficulty { get; private set; }
        public GemFactory Factory { get; private set; }
        public DynamicMatchChecker DynamicChecker { get; private set; }

        public int ActiveDropperCount { get; set; }
        public int DroppersRemaining { get; protected set; }
        /// <summary>
        /// Another dropper may enter only when the gem factory can make droppers, the dropper
        /// budget is not used up, and fewer than Model.MaxDroppers are on the board at once.
        /// </summary>
        public bool AdditionalDroppersAllowed => Factory.ContainsDroppers &&
                                                 DroppersRemaining > 0 &&
                                                 ActiveDropperCount < Model.MaxDroppers;

        public StatePhase Phase { get; private set; }
        public int Rows => Model.Rows;
        public int Columns => Model.Columns;

        public CellElement[,] Cells { get; private set; }
        public DigElement[,] Digs { get; private set; }
        public CarpetElement[,] Carpets { get; private set; }
        public RelicElement[] Relics { get; private set; }
        public WidgetElement[] Widgets { get; private set; }
        public HudState Hud { get; private set; }
        public Dictionary<int, EmitterElement> EmittersByRuid { get; private set; }
        public Dictionary<int, ConsumerElement> ConsumersByRuid { get; private set; }
        public Dictionary<int, RelicElement> RelicsByRuid { get; private set; }
        public Dictionary<int, WidgetElement> WidgetsByRuid { get; private set; }

        public List<EmitterElement> DropperEmitters { get; private set; }
        public EmitterElement EmitterWithDropperToken { get; private set; }

        /// <summary>
        /// Per-cell color bitmask read by the no-match checks; 0 means the cell cannot take part in
        /// a match.
        /// </summary>
        public int[,] ColorGrid { get; set; }
        /// <summary>
        /// Scratch flags shared by any pass that walks the grid; callers clear them with SweepMarks
        /// before use, and they stay set afterwards.
        /// </summary>
        public bool[,] Marked { get; set; }
        
        public int RelicSetIdx { get; private set; }

        /// <summary>
        /// Bitwise OR of every widget's collection color, which lets FindWidgetAcceptingColor
        /// reject a color without scanning the widgets.
        /// </summary>
        public int WidgetCollectionColors;

        /// <summary>
        /// A relicSet of -1 picks the relic set at random; any other value is used directly as the
        /// index into Model.RelicSet.
        /// </summary>
        public BoardState(BoardModel board, Match3.Difficulty difficulty, int relicSet = -1)
        {
            Model = board;
            Difficulty = difficulty;

            Factory = new GemFactory(Model, Difficulty);
            DynamicChecker = new DynamicMatchChecker(this);

            ActiveDropperCount = 0;
            DroppersRemaining = 0;

            Cells = new CellElement[Rows, Columns];
            Digs = new DigElement[Rows, Columns];
            if (Model.UseCarpet)
            {
                Carpets = new CarpetElement[Rows, Columns];
            }

            EmittersByRuid = new Dictionary<int, EmitterElement>();
            ConsumersByRuid = new Dictionary<int, ConsumerElement>();
            RelicsByRuid = new Dictionary<int, RelicElement>();
            WidgetsByRuid = new Dictionary<int, WidgetElement>();

            DropperEmitters = new List<EmitterElement>();
            EmitterWithDropperToken = null;

            ColorGrid = new int[Rows, Columns];
            Marked = new bool[Rows, Columns];

            // This first pass only creates the cell objects by type, so every cell exists before
            // any cell is initialized in the second pass.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    CellData cellData = Match3Data.Cells[board.Cells[row, col].Name];

                    switch (cellData.CellType)
                    {
                        case Match3.CellType.Emitter:
                            EmitterElement emitterElem = new EmitterElement(this, row, col);

                            Cells[row, col] = emitterElem;
                            EmittersByRuid.Add(emitterElem.Ruid, emitterElem);
                            // Only emitters flagged in the model take part in dropper emission.
                            if (Model.Cells[row, col].EmitDroppers)
                            {
                                DropperEmitters.Add(emitterElem);
                            }

                            break;

                        case Match3.CellType.Consumer:
                            ConsumerElement consumerElem = new ConsumerElement(this, row, col);

                            Cells[row, col] = consumerElem;
                            ConsumersByRuid.Add(consumerElem.Ruid, consumerElem);

                            break;

                        default:
                            Cells[row, col] = new CellElement(this, row, col);
                            break;
                    }
                }
            }

            if (DropperEmitters.Count > 0)
            {
                // The emitter that releases the next dropper is picked at random among the dropper
                // emitters; NotifyDropperEmitted picks again after each emission.
                EmitterWithDropperToken = DropperEmitters[UnityEngine.Random.Range(0, DropperEmitters.Count)];
            }

            List<CellCoord> pendingRandomStartups = new List<CellCoord>();

            // Counts droppers the level already places, so they are subtracted from the dropper
            // budget below.
            ActiveDropperCount = 0;
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    Cells[row, col].Initialize(); // Generate cells first
                    Digs[row, col] = null;
                    if (Carpets != null)
                    {
                        Carpets[row, col] = null;
                    }

                    if (Cells[row, col].IsContainer)
                    {
                        Digs[row, col] = new DigElement(this, row, col); // Then digs if there are any

                        if (Model.UseCarpet)
                        {
                            Carpets[row, col] = new CarpetElement(this, row, col);
                        }
                    }
                    // Gems are placed only in container cells with a nonzero Tag, and the model's
                    // gem name is picked by the difficulty index.
                    if (Cells[row, col].IsContainer && Cells[row, col].Tag != 0)
                    {
                        string gemName = Model.Cells[row, col].Gem[(int)Difficulty];
                        // Random-startup gems are queued rather than created, so their color check
                        // sees fixed gems on both sides and not only those earlier in the scan.
                        if (Match3Data.Gems[gemName].HasProperty(Match3.GemProperties.RandomStartup))
                        {
                            pendingRandomStartups.Add(CellCoord.Create(row, col));
                        }
                        else
                        {
                            CreateGemAt(row, col, gemName);
                            GetGemAt(row, col).CreateInitialBlockers(Model.Cells[row, col]);
                            if (GetGemAt(row, col).Data.IsDropper)
                            {
                                ActiveDropperCount++;
                            }
                        }
                    }
                }
            }

            Hud = new HudState(this);

            // Rebuilds ColorGrid from matchable gems only, so placed gems that cannot match never
            // block a random color.
            ResetColorGrid();
            // Queued gems are created in row-major order, and each one writes its color through
            // CreateGemAt, so later random gems also avoid lines with earlier ones.
            foreach (CellCoord coord in pendingRandomStartups)
            {
                CreateRandomGem(coord.Row, coord.Col);
            }

            // When the HUD has a color goal keyed by 2048, the dropper budget is that goal amount
            // minus droppers already placed: a goal of 5 with 2 placed leaves 3 to emit.
            if (Hud.HasColorGoal(2048))
            {
                DroppersRemaining = Hud.GoalAmounts[Hud.ColorToGoalIndex[2048]].Value - ActiveDropperCount;
            }

            if (Model.ContainsRelics)
            {
                int idx = relicSet == -1 ? RandomService.Inst.Master.Next(Model.RelicSet.Count) : relicSet;

                Relics = new RelicElement[Model.Relics.Count];
                for (int i = 0; i < Model.Relics.Count; i++)
                {
                    // Each relic takes its entry from the chosen set, so Model.RelicSet[idx] needs
                    // an entry for every relic in Model.Relics.
                    Relics[i] = new RelicElement(this, Match3Data.Relics[Model.Relics[i]], Model.RelicSet[idx][i]);
                }

                RelicSetIdx = idx;
            }

            Widgets = new WidgetElement[Model.Widgets.Count];
            WidgetCollectionColors = 0;
            if (Model.Widgets.Count > 0)
            {
                for (int i = 0; i < Model.Widgets.Count; i++)
                {
                    Widgets[i] = new WidgetElement(this, Model.Widgets[i]);
                    // Widgets collecting colors 1 and 4 leave a mask of 5.
                    WidgetCollectionColors |= (int)Widgets[i].CollectionGem.Color;
                    WidgetsByRuid.Add(Widgets[i].Ruid, Widgets[i]);
                }
            }

            // Rebuilt once more after relics and widgets exist, then fall connectivity is computed
            // before the board is left in NotRunning.
            ResetColorGrid();
            UpdateConnectivity();

            Phase = StatePhase.NotRunning;
        }

        /// <summary>
        /// Writes the new gem's color straight into ColorGrid, so later random placements in the
        /// same scan see it without a full rebuild.
        /// </summary>
        private void CreateGemAt(int row, int col, string gemName)
        {
            GemElement gemElem = new GemElement(this, gemName);

            gemElem.SnapGem(row, col);
            ColorGrid[row, col] = (int)gemElem.Data.Color;
        }

        /// <summary>
        /// Tries up to 20 draws from the random tier named by the cell's model gem, then up to 20
        /// draws from NextGemNoDroppers. If neither finds a color, it falls back to the "Red" gem
        /// data even if that forms a line. Model blockers are added in every case.
        /// </summary>
        private void CreateRandomGem(int row, int col)
        {
            string gemName = Model.Cells[row, col].Gem[(int)Difficulty];

            GemData gemData = null;
            bool validMatch = false;
            int tries = 20;
            for (; !validMatch && tries > 0; tries--)
            {
                switch (Match3Data.Gems[gemName].Color)
                {
                    case Match3.Color.Random1:
                        gemData = Factory.NextGemRandom1();
                        break;

                    case Match3.Color.Random2:
                        gemData = Factory.NextGemRandom2();
                        break;

                    case Match3.Color.Random3:
                        gemData = Factory.NextGemRandom3();
                        break;
                }

                validMatch = ValidateRandomColor(row, col, (int)gemData.Color);
            }

            if (!validMatch)
            {
                tries = 20;
                for (; !validMatch && tries > 0; tries--)
                {
                    gemData = Factory.NextGemNoDroppers();

                    validMatch = ValidateRandomColor(row, col, (int)gemData.Color);
                }
            }

            if (!validMatch)
            {
                gemData = Match3Data.Gems["Red"];
            }

            CreateGemAt(row, col, gemData.Name);
            GetGemAt(row, col).CreateInitialBlockers(Model.Cells[row, col]);
        }

        /// <summary>
        /// Colors are bitmasks, so three cells form a line when the AND of their colors is nonzero.
        /// The six checks cover every horizontal and vertical line of three that includes this
        /// cell: two before it, one on each side, and two after it. With 4 and 4 to the left, color
        /// 4 gives 4 &amp; 4 &amp; 4 = 4 and is rejected, while color 2 gives 0 and passes. A check
        /// runs only when its cells are on the board, and empty cells hold 0, so they never cause a
        /// rejection.
        /// </summary>
        private bool ValidateRandomColor(int row, int col, int color)
        {
            bool valid = true;

            if (col > 1 && valid)
            {
                valid = (ColorGrid[row, col - 2] & ColorGrid[row, col - 1] & color) == 0;
            }

            if (col > 0 && col < (Columns - 1) && valid)
            {
                valid = (ColorGrid[row, col - 1] & ColorGrid[row, col + 1] & color) == 0;
            }

            if (col < (Columns - 2) && valid)
            {
                valid = (ColorGrid[row, col + 2] & ColorGrid[row, col + 1] & color) == 0;
            }

            if (row > 1 && valid)
            {
                valid = (ColorGrid[row - 2, col] & ColorGrid[row - 1, col] & color) == 0;
            }

            if (row > 0 && row < (Rows - 1) && valid)
            {
                valid = (ColorGrid[row - 1, col] & ColorGrid[row + 1, col] & color) == 0;
            }

            if (row < (Rows - 2) && valid)
            {
                valid = (ColorGrid[row + 2, col] & ColorGrid[row + 1, col] & color) == 0;
            }

            return valid;
        }

        /// <summary>
        /// Only the HUD is disposed here; the grids and lookups are left as they are.
        /// </summary>
        protected override void CustomDispose()
        {
            Hud.Dispose();
            Hud = null;
        }

        /// <summary>
        /// Expects that to have the same rows and columns. Cells, digs and carpets are copied into
        /// the existing elements, and a dig or carpet element is created here only where the source
        /// has one and this board does not.
        /// </summary>
        public void CopyData(BoardState that)
        {
            Phase = that.Phase;

            for (int row = 0; row < that.Rows; row++)
            {
                for (int col = 0; col < that.Columns; col++)
                {
                    // Always get the cells first, because the digs data may rely on valid neighbor cells
                    Cells[row, col].CopyData(that.Cells[row, col]);

                    if (that.Digs[row, col] != null)
                    {
                        if (Digs[row, col] == null)
                        {
                            Digs[row, col] = new DigElement(this, that.Digs[row, col]);
                        }

                        Digs[row, col].CopyData(that.Digs[row, col]);
                    }

                    if (Model.UseCarpet && that.Carpets[row, col] != null)
                    {
                        if (Carpets[row, col] == null)
                        {
                            Carpets[row, col] = new CarpetElement(this, that.Carpets[row, col]);
                        }

                        Carpets[row, col].CopyData(that.Carpets[row, col]);
                    }
                }
            }

            // Connectivity is recomputed from the copied cells rather than copied over, which is
            // why it runs after the cell loop.
            UpdateConnectivity();

            if (Model.ContainsRelics)
            {
                for (int i = 0; i < Relics.Length; i++)
                {
                    Relics[i].CopyData(that.Relics[i]);
                }
            }

            for (int i = 0; i < Widgets.Length; i++)
            {
                Widgets[i].CopyData(that.Widgets[i]);
            }

            Hud.CopyData(that.Hud);

            ActiveDropperCount = that.ActiveDropperCount;
            DroppersRemaining = that.DroppersRemaining;
            // The token is remapped to this board's emitter at the same coordinates, so it never
            // refers to an element of the source board.
            EmitterWithDropperToken = that.EmitterWithDropperToken == null ? null : Cells[that.EmitterWithDropperToken.Row, that.EmitterWithDropperToken.Col] as EmitterElement;
        }

        /// <summary>
        /// Starts the HUD simulation and switches to Dynamic, so the next UpdateSimulation runs the
        /// full per-gem update.
        /// </summary>
        public void BeginSimulation()
        {
            Hud.BeginSimulation();
            SetPhase(StatePhase.Dynamic);
        }

        public void EndSimulation()
        {
        }

        /// <summary>
        /// Setting the phase that is already current does nothing and raises no event.
        /// </summary>
        public void SetPhase(StatePhase phase)
        {
            if (Phase == phase)
            {
                return;
            }

            StatePhase oldPhase = Phase;

            Phase = phase;
            switch (Phase)
            {
                case StatePhase.Static:
                    break;

                case StatePhase.Dynamic:
                    break;

                // This phase is transient: it recomputes connectivity and recurses into Dynamic.
                // The inner call raises PhaseChangedEvent(Dynamic, UpdateConnectivity) first, and
                // this call then raises it again with Dynamic and the phase held before, because
                // Phase is already Dynamic by then.
                case StatePhase.UpdateConnectivity:
                    UpdateConnectivity();
                    SetPhase(StatePhase.Dynamic);
                    break;

                case StatePhase.NotRunning:
                    break;
            }
            if (PhaseChangedEvent != null)
            {
                PhaseChangedEvent(Phase, oldPhase);
            }
        }

        /// <summary>
        /// The match checker and the HUD update on every call in any phase; only the Dynamic phase
        /// updates emitters, consumers and gems.
        /// </summary>
        public void UpdateSimulation(float timeDelta)
        {
            DynamicChecker.UpdateSimulation(timeDelta);

            switch (Phase)
            {
                case StatePhase.NotRunning:
                    break;

                case StatePhase.Dynamic:
                    bool boardIsStatic = true;

                    foreach (EmitterElement emitterElement in EmittersByRuid.Values)
                    {
                        emitterElement.UpdateSimulation();
                    }

                    foreach (ConsumerElement consumerElement in ConsumersByRuid.Values)
                    {
                        // Each consumption removes one dropper from the active count and notifies
                        // ConsumptionEvent listeners.
                        if (consumerElement.CheckForConsumption())
                        {
                            ActiveDropperCount--;
                            if (ConsumptionEvent != null)
                            {
                                ConsumptionEvent(consumerElement);
                            }
                        }
                    }

                    // Gems update from the highest row index down to row 0. The board counts as
                    // static only if every gem is Static and not pending destruction and no cell
                    // is locked, so one moving gem keeps the phase Dynamic for another frame.
                    for (int row = Rows - 1; row >= 0; row--)
                    {
                        for (int col = 0; col < Columns; col++)
                        {
                            GemElement gemElem = Cells[row, col].Gem;

                            if (gemElem != null)
                            {
                                gemElem.UpdateSimulation(timeDelta);
                                boardIsStatic &= gemElem.GemState == GemElement.GemStateType.Static;
                                boardIsStatic &= !gemElem.IsPendingDestruction;
                            }

                            boardIsStatic &= !Cells[row, col].IsLocked;
                        }
                    }

                    // Static is entered only when the whole frame ended with everything at rest.
                    if (boardIsStatic)
                    {
                        SetPhase(StatePhase.Static);
                    }

                    break;
            }

            Hud.SimulationUpdate(timeDelta);
        }

        //--------------------------------------------------------------------------
        // Connectivity
        //--------------------------------------------------------------------------

        // Assigns connectivity bits for each cell, as follows:
        //
        // XY3 | XX4 | XX5
        // -----------------
        // XX2 | CUR | XX6
        // -----------------
        // C1X | CX0 |
        // 
        // 0 bit = Upstream cell can fall directly down into this cell.
        // 1 bit = Can fall diagonally from the lower left cell into this cell.
        // 2 bit = Can fall diagonally from the lower right cell into this cell.
        // 3 bit = If S bit, falling the down case trumps the diagonal cases.

        public void UpdateConnectivity()
        {
            // Marked is reused here as the set of cells whose bits are already final for this
            // pass.
            SweepMarks();

            // First pass: mark all LOCKED cells...
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    Cells[row, col].UpstreamConnection = 0; // Clear all connectivity - will recompute

                    // Cells that cannot connect are marked, so they keep 0 and never receive fall
                    // bits.
                    if (!Cells[row, col].IsConnectable)
                    {
                        Mark(row, col);
                    }
                }
            }

            // First part of second pass:
            //...then handle all Emitter chains, as their motion supercedes all other rules
            foreach (EmitterElement emitterElem in EmittersByRuid.Values)
            {
                // Walks each emitter's Downstream chain until it reaches a marked or
                // non-connectable cell. Each cell on the chain gets 9, which is bits 0 and 3, and
                // is marked so the general pass below skips it and adds no diagonal bits.
                for (CellElement cell = emitterElem.Downstream; cell != null; cell = cell.Downstream)
                {
                    if (IsMarked(cell.Coord) || !cell.IsConnectable)
                    {
                        break;
                    }

                    cell.UpstreamConnection = 8 | 1;
                    Mark(cell.Coord);
                }
            }

            // Second part of second pass:
            // Iterate through all other unmarked cells...
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    CellElement cell = Cells[row, col];
                    if (IsMarked(cell.Coord))
                    {
                        continue;
                    }

                    // Bit 0 needs a connectable cell directly upstream.
                    if (cell.Upstream != null && cell.Upstream.IsConnectable)
                    {
                        cell.UpstreamConnection = 1;
                    }

                    // Diagonal bits 1 and 2 are added for a connectable upstream-left or
                    // upstream-right neighbour when mixed falling is on globally or bit 3 is
                    // clear.
                    if (Match3Data.Global.UseMixedFalling || (cell.UpstreamConnection & 8) == 0)
                    {
                        if (cell.UpstreamLeft != null && cell.UpstreamLeft.IsConnectable)
                        {
                            cell.UpstreamConnection |= 2;
                        }

                        if (cell.UpstreamRight != null && cell.UpstreamRight.IsConnectable)
                        {
                            cell.UpstreamConnection |= 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cell keeps a color only when it is a container holding a matchable gem; every other
        /// cell gets 0.
        /// </summary>
        public void ResetColorGrid()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    CellElement cellElement = Cells[row, col];
                    GemElement gemElement = Cells[row, col].Gem;
                    bool isValid = cellElement.IsContainer && gemElement != null && gemElement.IsMatchable;
                    ColorGrid[row, col] = (int)(isValid ? gemElement.Data.Color : 0);
                }
            }
        }

        /// <summary>
        /// Like ResetColorGrid, but it also zeroes gems that are not static, so checks made while
        /// pieces fall see only settled gems.
        /// </summary>
        public void ResetDynamicColorGrid()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    CellElement cellElement = Cells[row, col];
                    GemElement gemElement = Cells[row, col].Gem;
                    bool isValid = cellElement.IsContainer &&
                                   gemElement != null &&
                                   gemElement.IsStatic &&
                                   gemElement.IsMatchable;
                    ColorGrid[row, col] = (int)(isValid ? gemElement.Data.Color : 0);
                }
            }
        }

        /// <summary>
        /// Moves the gem and writes its color, so ColorGrid stays in step after each shuffle
        /// placement.
        /// </summary>
        public void ShuffleGemTo(GemElement gem, int row, int col)
        {
            gem.SnapGem(row, col);
            ColorGrid[row, col] = (int)gem.Data.Color;
        }

        public void SweepMarks()
        {
            Array.Clear(Marked, 0, Marked.Length);
        }

        public bool IsMarked(int row, int col)
        {
            return Marked[row, col];
        }

        public bool IsMarked(CellCoord coord)
        {
            return Marked[coord.Row, coord.Col];
        }

        public void Mark(int row, int col, bool value = true)
        {
            Marked[row, col] = value;
        }

        public void Mark(CellCoord coord, bool value = true)
        {
            Marked[coord.Row, coord.Col] = value;
        }

        public void Shuffle()
        {
            BoardShuffler.Shuffle(this);
        }

        public bool IsOnBoard(int row, int col)
        {
            return (row >= 0 && row < Rows && col >= 0 && col < Columns);
        }

        /// <summary>
        /// Bounds-checked: returns null off the board, for a cell that is neither a container nor a
        /// consumer, and for an empty cell. Consumer cells count here, so a gem sitting in a
        /// consumer can still be found.
        /// </summary>
        public GemElement TryGetGemAt(int row, int col)
        {
            if (!IsOnBoard(row, col) ||
                ((!Cells[row, col].IsContainer && Cells[row, col].CellType != Match3.CellType.Consumer) ||
                 Cells[row, col].Gem == null))
            {
                return null;
            }

            return Cells[row, col].Gem;
        }

        /// <summary>
        /// No bounds check: row and col must lie on the board, or the array access throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool HasGem(int row, int col)
        {
            return Cells[row, col].IsContainer && Cells[row, col].Gem != null;
        }

        /// <summary>
        /// Same on-board precondition, and no container check is made.
        /// </summary>
        public GemElement GetGemAt(int row, int col)
        {
            return Cells[row, col].Gem;
        }

        /// <summary>
        /// Bounds are checked first, so off-board coordinates give false.
        /// </summary>
        public bool HasSwappableGem(int row, int col)
        {
            return IsOnBoard(row, col) && HasGem(row, col) && Cells[row, col].Gem.IsSwappable;
        }

        /// <summary>
        /// When one side is empty, the destination cell of the missing gem is told an empty slot
        /// swaps out: with gem1 null, the cell at row2, col2 gets NotifyEmptySwapOut.
        /// </summary>
        public void SwapGems(int row1, int col1, int row2, int col2)
        {
            GemElement gem1 = TryGetGemAt(row1, col1);
            GemElement gem2 = TryGetGemAt(row2, col2);

            if (gem1 != null)
            {
                gem1.SwapGemTo(row2, col2);
            }
            else
            {
                Cells[row2, col2].NotifyEmptySwapOut();
            }

            if (gem2 != null)
            {
                gem2.SwapGemTo(row1, col1);
            }
            else
            {
                Cells[row1, col1].NotifyEmptySwapOut();
            }
        }

        /// <summary>
        /// Gems that settle in a consumer are not queued; all others are queued, or given a fresh
        /// delay, through the checker.
        /// </summary>
        public void NotifyGemSettled(GemElement gem)
        {
            if (Cells[gem.Row, gem.Col].CellType == Match3.CellType.Consumer)
            {
                return;
            }

            DynamicChecker.AddCandidate(gem);
        }

        /// <summary>
        /// The result comes from a pool and goes back straight after the event, so handlers must
        /// not keep it past their call.
        /// </summary>
        public void NotifyCheckForDynamicMatch(GemElement gem)
        {
            MoveResult result = Match3Data.Evaluator.CheckForDynamicMatch(this, gem.Row, gem.Col);
            if (result != null)
            {
                if (DynamicMatchEvent != null)
                {
                    DynamicMatchEvent(result);
                }

                MoveResult.ReturnToPool(result);
            }
        }

        /// <summary>
        /// Returns the first widget whose collection color equals color exactly. If that widget is
        /// not accepting gems, null is returned without looking at other widgets of that color.
        /// With a mask of 5, color 2 is rejected at once.
        /// </summary>
        public WidgetElement FindWidgetAcceptingColor(int color)
        {
            if ((WidgetCollectionColors & color) == 0)
            {
                return null;
            }

            foreach (WidgetElement widget in WidgetsByRuid.Values)
            {
                if ((int)widget.CollectionGem.Color == color)
                {
                    if (widget.IsAcceptingGems())
                    {
                        return widget;
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Called for each dropper that enters: one more active, one fewer remaining, and a fresh
        /// random dropper emitter takes the token. DropperEmitters must not be empty here.
        /// </summary>
        public void NotifyDropperEmitted()
        {
            ActiveDropperCount++;
            DroppersRemaining--;

            EmitterWithDropperToken = DropperEmitters[UnityEngine.Random.Range(0, DropperEmitters.Count)];
        }

        /// <summary>
        /// Lists, in row-major order, the coordinates of gems with a basic color and no blocker
        /// from TryGetNextBlocker.
        /// </summary>
        public List<CellCoord> FindAllBasicUnblockedGems()
        {
            List<CellCoord> coords = new List<CellCoord>();

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    GemElement gemElem = TryGetGemAt(row, col);

                    if (gemElem == null)
                    {
                        continue;
                    }

                    if (gemElem.Data.IsBasicColor && gemElem.TryGetNextBlocker() == null)
                    {
                        coords.Add(CellCoord.Create(row, col));
                    }
                }
            }

            return coords;
        }

        /// <summary>
        /// Tallies the same gems as FindAllBasicUnblockedGems by color and returns the most
        /// frequent one. On a tie, the color met first in dictionary enumeration wins, and with no
        /// such gems the result is Inert.
        /// </summary>
        public Match3.Color FindMaxUnblockedColor()
        {
            Dictionary<Match3.Color, int> frequencies = new Dictionary<Match3.Color, int>();

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    GemElement gemElem = TryGetGemAt(row, col);

                    if (gemElem == null)
                    {
                        continue;
                    }

                    if (gemElem.Data.IsBasicColor && gemElem.TryGetNextBlocker() == null)
                    {
                        if (!frequencies.ContainsKey(gemElem.Data.Color))
                        {
                            frequencies.Add(gemElem.Data.Color, 0);
                        }

                        frequencies[gemElem.Data.Color]++;
                    }
                }
            }

            int max = -1;
            Match3.Color maxColor = Match3.Color.Inert;

            Dictionary<Match3.Color, int>.Enumerator it = frequencies.GetEnumerator();
            while (it.MoveNext())
            {
                if (it.Current.Value > max)
                {
                    max = it.Current.Value;
                    maxColor = it.Current.Key;
                }
            }

            return maxColor;
        }
    }
}

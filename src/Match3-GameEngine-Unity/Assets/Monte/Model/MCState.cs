/*
 * Simulates match-three turns on a private MCBoardState built from a BoardModel. PlayMove swaps
 * the chosen cells, spends one move, evaluates and applies the match through the shared
 * ActionList, then runs the fall sequence. In that sequence gems drop and emit until still, cells
 * whose colour or box changed are rechecked for dynamic matches, larger matches are applied first,
 * and queued widget triggers run only in a pass that found no dynamic match. Every
 * Actions.Evaluate* call is followed by ProcessActions, which applies the queued elements and
 * resets the list before the next evaluation. The log methods print the board, HUD and moves only
 * when the logger is in debug mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame.Monte
{
    public class MCState : DisposableObject
    {
        public BoardModel Model { get; private set; }
        public Difficulty Difficulty { get; private set; }
        public bool ForceEmit { get; private set; }

        public ActionList Actions { get; private set; }
        public MCBoardState Board { get; private set; }

        /// <summary>
        /// Trigger count per widget, indexed like Board.Widgets; onWidgetTriggered increments it
        /// and CopyData zeroes it.
        /// </summary>
        public int[] TriggeredWidgets { get; private set; }

        private int _boardLogCounter;

        /// <summary>
        /// Dynamic-match results are bucketed by TargetCount under keys 0 to 10, and the cell that
        /// produced each result is kept at the same index in the start-point list; addResult and
        /// clearResults keep the two lists in step.
        /// </summary>
        private Dictionary<int, List<CellCoord>> _moveResultStartPoints;
        private Dictionary<int, List<MoveResult>> _moveResultList;
        private readonly int DEFAULT_MOVE_RESULT_LIST_CAPACITY = 20;
        /// <summary>
        /// _boardCopy holds each cell's gem colour (None when empty) taken before a fall, and
        /// _boardBoxCopy holds whether each cell had a box with hit points left; findChangeCells
        /// compares the live board against both.
        /// </summary>
        private Match3.Color[][] _boardCopy;
		private bool[][] _boardBoxCopy;
        /// <summary>
        /// _fallChangedIndices marks cells to recheck for dynamic matches; _alreadyEvaluated marks
        /// cells already used as targets of a match applied in the current pass.
        /// </summary>
        private bool[][] _fallChangedIndices;
        private bool[][] _alreadyEvaluated;

        /// <summary>
        /// Widgets whose trigger event fired but whose action hasn't run yet; EvaluateWidgets pops
        /// them, so the most recent trigger runs first.
        /// </summary>
        private Stack<WidgetElement> _pendingTriggeredWidgets = new Stack<WidgetElement>();

        /// <summary>
        /// Reused per-cell text buffer that logBoard fills before writing each row.
        /// </summary>
        private string[][] _cellInfo;

        /// <summary>
        /// BeginSimulation is called on the new board before anything else reads it. Every scratch
        /// grid is Rows by Columns, so it can be indexed with the same coordinates as Board.Cells.
        /// </summary>
        public MCState(BoardModel board, Difficulty difficulty, GemList gemList, int relicSet = -1)
        {
            Model = board;
            Difficulty = difficulty;
            Board = new MCBoardState(board, difficulty, gemList, relicSet);
            Board.BeginSimulation();

            _boardCopy = new Match3.Color[board.Rows][];
            _fallChangedIndices = new bool[board.Rows][];
            _boardBoxCopy = new bool[board.Rows][];
            _alreadyEvaluated = new bool[board.Rows][];

            for (int r = 0; r < board.Rows; ++r)
            {
                _fallChangedIndices[r] = new bool[board.Columns];
                _alreadyEvaluated[r] = new bool[board.Columns];
                _boardBoxCopy[r] = new bool[board.Columns];
                _boardCopy[r] = new Match3.Color[board.Columns];
            }

            _moveResultList = new Dictionary<int, List<MoveResult>>();
            _moveResultStartPoints = new Dictionary<int, List<CellCoord>>();

            // The inclusive bound gives eleven buckets, keys 0 through 10; a result whose
            // TargetCount falls outside them makes addResult throw KeyNotFoundException.
            for (int i = 0; i <= 10; ++i)
            {
                _moveResultList.Add(i, new List<MoveResult>(DEFAULT_MOVE_RESULT_LIST_CAPACITY));
                _moveResultStartPoints.Add(i, new List<CellCoord>(DEFAULT_MOVE_RESULT_LIST_CAPACITY));
            }

            Actions = new ActionList();

            _cellInfo = new string[board.Rows][];
            for (int i = 0; i < board.Rows; ++i)
            {
                _cellInfo[i] = new string[board.Columns];
            }

            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetTriggeredEvent += onWidgetTriggered;
            }
            // Sized from Board.Widgets, so an index into either array refers to the same widget.
            TriggeredWidgets = new int[Board.Widgets.Length];
        }

        private void addResult(MoveResult result, CellCoord startPoint)
        {
            // A result with 3 targets lands in bucket 3, and its start point goes to the same
            // position in the parallel list, so doFallSequence can read both with one index j.
            _moveResultList[result.TargetCount].Add(result);
            _moveResultStartPoints[result.TargetCount].Add(startPoint);
        }

        private void clearResults(int numTargets)
        {
            _moveResultList[numTargets].Clear();
            _moveResultStartPoints[numTargets].Clear();
        }

        /// <summary>
        /// Widget handlers are removed before the board is disposed, so the widgets stop calling
        /// onWidgetTriggered on this object.
        /// </summary>
        protected override void CustomDispose()
        {
            Actions.Reset();
            Actions = null;

            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetTriggeredEvent -= onWidgetTriggered;
            }

            Board.Dispose();
            Board = null;
            Model = null;
            _fallChangedIndices = null;
            _boardCopy = null;
            _boardBoxCopy = null;
            _alreadyEvaluated = null;

            foreach (KeyValuePair<int, List<CellCoord>> kvp in _moveResultStartPoints)
            {
                kvp.Value.Clear();
            }
            _moveResultStartPoints.Clear();
            _moveResultStartPoints = null;

            foreach (KeyValuePair<int, List<MoveResult>> kvp in _moveResultList)
            {
                for (int i = 0; i < kvp.Value.Count; ++i)
                {
                    kvp.Value[i] = null;
                }
                kvp.Value.Clear();
            }
            _moveResultList.Clear();
            _moveResultList = null;

            TriggeredWidgets = null;
            _pendingTriggeredWidgets = null;
        }

        /// <summary>
        /// Only the board contents come from the other state. Pending widget triggers and
        /// per-widget counts are reset so tallies from an earlier run don't carry over. The scratch
        /// grids need no copy because each pass rewrites them.
        /// </summary>
        public void CopyData(MCState state)
        {
            Board.CopyData(state.Board);
            _pendingTriggeredWidgets.Clear();
            for (int i = 0; i < TriggeredWidgets.Length; ++i)
            {
                TriggeredWidgets[i] = 0;
            }
        }

        public bool IsEndOfGame { get { return Board.Hud.IsEndOfGame; } }
        public bool Won { get { return Board.Hud.Won; } }
        public bool Lost { get { return Board.Hud.Lost; } }
        public bool MidGame { get { return Board.Hud.MidGame; } }

        public void Shuffle()
        {
            BoardShuffler.Shuffle(Board);
        }

        /// <summary>
        /// Lookahead runs log to the strategy log, real moves to the game log.
        /// </summary>
        private int getLogHandle(bool thinkAhead)
        {
            return thinkAhead ? FileInfo.Inst.StratLogHandle : FileInfo.Inst.GameLogHandle;
        }

        public void PlayMove(ValidMove move, bool thinkAhead = false)
        {

            if (Board.Widgets != null && Board.Widgets.Length > 0)
            {
                foreach (WidgetElement widget in Board.Widgets)
                {
                    Logger.Inst.DebugWrite("widget amount before move: " + widget.CurrentAmount + "|" + widget.TargetAmount + "\n", getLogHandle(thinkAhead));
                }

                Logger.Inst.DebugWrite("\n", getLogHandle(thinkAhead));
            }


            // A Second.Row of -1 marks a single-cell move, which isBombMove also counts as a bomb
            // move; such a move skips the swap entirely.
            if (move.Second.Row != -1)
            {
                Board.LockForSwapping(move);

                // Checked before SwapGems, so the bomb is still on the cell it started from when
                // the carpet cover is compared.
                if (Model.UseCarpet)
                {
                    CheckCarpetSwap(move.First, move.Second);
                }

                Board.SwapGems(move.First.Row, move.First.Col, move.Second.Row, move.Second.Col);
                Board.UnlockForSwapping(move);
            }

            // Every move costs one, whether or not it makes a match.
            Board.Hud.Moves.Value--;

            // Box snapshot taken before the match is applied, so boxes that the match breaks are
            // flagged as changed in the first fall pass.
            copyBoxBoard();
            Actions.Evaluate(Board, move);
            ProcessActions();
            Board.UpdateConnectivity();
            logBoard("After Match Eval: ", getLogHandle(thinkAhead), true);

            doFallSequence(thinkAhead);
            Board.Hud.SimulationUpdate(0);
        }

        /// <summary>
        /// Repeats passes until one finds no dynamic match and triggers no widget. Returns true
        /// when more than one pass ran. For example, if the first pass finds a match and the second
        /// finds nothing, loopCounter ends at 2 and the result is true; a settled board with no
        /// pending widgets gives one pass and false.
        /// </summary>
        private bool doFallSequence(bool thinkAhead)
        {
            bool anyChanged = true;

            int loopCounter = 0;
            while (anyChanged)
            {
                loopCounter++;
                // More than 40 passes is treated as a runaway cascade and aborts with an
                // exception.
                if (loopCounter > 40)
                {
                    throw new System.Exception("infinite loop");
                }

                anyChanged = false;

                // The colour snapshot is taken before falling, so findChangeCells flags gems that
                // moved in or were emitted during this pass.
                copyBoard();

                // Perform the drops
                fall(thinkAhead);

                findChangeCells();

                // Re-snapshotting boxes here, before the dynamic matches below are applied, lets
                // the next pass flag boxes that those matches break.
                copyBoxBoard();
                for (int r = 0; r < Board.Rows; r++)
                {
                    for (int c = 0; c < Board.Columns; ++c)
                    {
                        if (_fallChangedIndices[r][c])
                        {
                            MoveResult result = Match3Data.Evaluator.CheckForDynamicMatch(Board, r, c);
                            if (result != null)
                            {
                                addResult(result, new CellCoord() { Row = r, Col = c });
                                anyChanged = true;
                            }
                        }
                    }
                }

                // Buckets are walked from 10 targets down to 0, so bigger matches claim their
                // cells first. If a five-gem and a three-gem result share a cell, the five is
                // applied and marks its cells, and the three then finds a marked target and is
                // skipped.
                for (int i = 10; i >= 0; --i)
                {
                    int numOfThisTarget = _moveResultList[i].Count;
                    for (int j = 0; j < numOfThisTarget; ++j)
                    {
                        MoveResult result = _moveResultList[i][j];
                        CellCoord startPoint = _moveResultStartPoints[i][j];
                        int numTargets = result.TargetCount;

                        // check if any targets were already exploded by a previous 
                        // dynamic match
                        bool shouldCheckResult = false;
                        for (int k = 0; k < numTargets; ++k)
                        {
                            CellCoord target = result.Targets[k];
                            if (_alreadyEvaluated[target.Row][target.Col])
                            {
                                shouldCheckResult = true;
                            }
                        }
                        if (shouldCheckResult)
                        {
                            continue;
                        }

                        if (!_fallChangedIndices[startPoint.Row][startPoint.Col])
                        {
                            continue;
                        }

                        Actions.MCEvaluateDynamicMatch(Board, result);

                        // cancel fall if the match(es) don't trigger an action
                        anyChanged = ProcessActions() || anyChanged;

                        // Targets are marked only after the match is applied, so later, smaller
                        // results that overlap it are skipped in this pass.
                        for (int k = 0; k < numTargets; ++k)
                        {
                            _alreadyEvaluated[result.Targets[k].Row][result.Targets[k].Col] = true;
                        }
                    }

                    // Emptying the bucket keeps this pass's results from being replayed in the
                    // next pass.
                    if (numOfThisTarget > 0)
                    {
                        clearResults(i);
                    }
                }

                bool announcementTriggered = false;
                // anyChanged is set only by dynamic matches, not by falling, so widgets run only
                // in a pass with no dynamic match; if any widget fires, the loop runs another
                // pass.
                if (!anyChanged && Board.Widgets != null && Board.Widgets.Length > 0)
                {
                    Logger.Inst.DebugWrite("widget amount after move, before widget: " + Board.Widgets[0].CurrentAmount + "\n", getLogHandle(thinkAhead));
                    announcementTriggered = EvaluateWidgets(thinkAhead);

                    if (announcementTriggered)
                    {
                        logBoard("After Widget Trigger", getLogHandle(thinkAhead), true);
                    }
                }
                anyChanged = announcementTriggered || anyChanged;

                Board.UpdateConnectivity();
            }

            return loopCounter != 1;
        }

        /// <summary>
        /// Runs the end-of-level sequence. It grants bombs and charges remaining moves for them,
        /// then explodes bombs and falls repeatedly until an explosion yields no action, then
        /// grants again. It returns once granting produces no action.
        /// </summary>
        public void doFinale()
        {
            while (true)
            {
                Actions.EvaluateFinaleGrantBombs(Board);

                // count each bomb as a move
                Board.Hud.Moves.Value -= Mathf.Min( ((ElementalAction)Actions.Actions[0]).ElementCount, Board.Hud.Moves.Value);

                if (!ProcessActions())
                {
                    return;
                }

                logBoard("Bombs Granted: ", FileInfo.Inst.GameLogHandle, true);

                while (true)
                {
                    Actions.EvaluateFinaleExplodeBombs(Board, false, false);
                    if (!ProcessActions())
                    {
                        break;
                    }
                    logBoard("Bombs Exploded: ", FileInfo.Inst.GameLogHandle, true);

                    doFallSequence(false);
                    logBoard("After Fall: ", FileInfo.Inst.GameLogHandle, true);
                }

            }
        }

        private void copyBoard()
        {
            for (int r = 0; r < Board.Rows; r++)
            {
                for (int c = 0; c < Board.Columns; c++)
                {
                    GemElement gem = Board.Cells[r, c].Gem;
                    if (gem == null)
                    {
                        _boardCopy[r][c] = Match3.Color.None;
                    }
                    else
                    {
                        _boardCopy[r][c] = gem.Color;
                    }
                }
            }
        }

        /// <summary>
        /// A box counts only while its HitPoints are above zero, matching findChangeCells, which
        /// treats a box at zero as gone.
        /// </summary>
        private void copyBoxBoard()
        {
            for (int r = 0; r < Board.Rows; r++)
            {
                for (int c = 0; c < Board.Columns; c++)
                {
                    GemElement gem = Board.Cells[r, c].Gem;
                    if (gem == null)
                    {
                        _boardBoxCopy[r][c] = false;
                    }
                    else
                    {
                        _boardBoxCopy[r][c] = (gem.Box != null) && gem.Box.HitPoints > 0;
                    }
                }
            }
        }

        // gems that changed have already been evaluated. those that didn't
        // might still exist in main moveResult table
        private void findChangeCells()
        { 
            // Also clears _alreadyEvaluated for the new pass. A cell is flagged when its gem's
            // colour differs from the snapshot, or when its box existed at the snapshot and is now
            // null or at zero hit points. Empty cells are never flagged.
            for (int row = 0; row < Board.Rows; ++row)
            {
                for (int col = 0; col < Board.Columns; ++col)
                {
                    _alreadyEvaluated[row][col] = false;
                    GemElement gem = Board.Cells[row, col].Gem;
                    if (gem == null)
                    {
                        _fallChangedIndices[row][col] = false;
                    }
                    else if (gem.Color != _boardCopy[row][col])
                    {
                        _fallChangedIndices[row][col] = true;
                    }
                    else
                    {
                        if (_boardBoxCopy[row][col])
                        {
                            if (gem.Box == null || gem.Box.HitPoints == 0)
                            {
                                _fallChangedIndices[row][col] = true;
                                continue;
                            }
                        }
                        _fallChangedIndices[row][col] = false;
                    }
                }
            }
 
        }

        /// <summary>
        /// For each consumer that reports consumption, the dropper is removed from the active count
        /// and from the dropper registry before its consumption action is applied. Returns true if
        /// any consumption produced an action.
        /// </summary>
        private bool EvaluateConsumers()
        {
            bool anyConsumed = false;
            foreach (ConsumerElement consumer in Board.ConsumersByRuid.Values)
            {
                if (consumer.CheckForConsumption())
                {
                    Board.ActiveDropperCount--;
                    Board.RemoveDropperRuid(consumer.Gem.Ruid);

                    Actions.EvaluateConsumption(Board, consumer);
                    anyConsumed = ProcessActions() || anyConsumed;
                }
            }
            return anyConsumed;
        }

        private bool EvaluateWidgets(bool thinkAhead)
        {
            if (thinkAhead) // don't do anything, just drop the gems
            {
                return false;
            }

            // Each popped widget has its action evaluated and applied, then gets
            // NotifyProcessComplete. A widget pushed while another is being processed is handled
            // by the same loop.
            bool anyWidget = false;
            while (_pendingTriggeredWidgets.Count > 0)
            {
                WidgetElement widget = _pendingTriggeredWidgets.Pop();
                Actions.EvaluateWidgetTrigger(Board, widget);
                ProcessActions();
                widget.NotifyProcessComplete();
                Logger.Inst.DebugWrite("\nWidget Activated!\n", thinkAhead ? FileInfo.Inst.StratLogHandle : FileInfo.Inst.GameLogHandle);
                anyWidget = true;
            }
            return anyWidget;
        }

        /// <summary>
        /// Applies each element of every queued action in three phases in order (unblocked,
        /// synchronization, completed), then resets the list so the same evaluation is not applied
        /// again. Returns true if any action had at least one element.
        /// </summary>
        private bool ProcessActions()
        {
            bool anyAction = false;
            foreach (ElementalAction action in Actions.Actions)
            {
                if (action.ElementCount > 0) { anyAction = true; }
                for (int r = 0; r < action.ElementCount; ++r)
                {
                    action.Elements[r].ProcessUnblocked(Board);
                    action.Elements[r].ProcessSynchronization(Board);
                    action.Elements[r].ProcessCompleted(Board);
                }
            }
            Actions.Reset();
            return anyAction;
        }

        public ValidMoveList FindValidMoves()
        {
            // A new list is built on every call.
            ValidMoveList validMoveList = new ValidMoveList();
            Match3Data.Evaluator.FindMoves(Board, validMoveList);
            return validMoveList;
        }

        /// <summary>
        /// Steps until a step reports no change; unlike doFallSequence, there is no pass cap here.
        /// </summary>
        private void fall(bool thinkAhead = false)
        {
            while (true)
            {
                if (!doFallStep(thinkAhead))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// One drop step. Outside lookahead, each emitter is offered the next gem, and
        /// Board.IncrGem is called only when an emitter returns a gem. Rows are then scanned from
        /// the bottom up, so a lower gem moves before the gem above it looks for space. Returns
        /// true if anything emitted, fell or was consumed.
        /// </summary>
        private bool doFallStep(bool thinkAhead = false)
        {
            bool changed = false;

            if (!thinkAhead)
            {
                // Drop new pieces into fall zones that have been triggered
                foreach (EmitterElement e in Board.EmittersByRuid.Values)
                {
                    string pulledGem = Board.PeekNextGem();
                    GemElement gem = e.MCEmit(pulledGem);
                    bool emitted = (gem != null);

                    if (emitted)
                    {
                        Board.IncrGem();
                        // A dropper emitted into the downstream cell is registered by Ruid so that
                        // EvaluateConsumers can later remove it.
                        if (e.Downstream.Gem.Color == Match3.Color.Dropper)
                        {
                            Board.AddDropperRuid(e.Downstream.Gem.Ruid, e.Downstream.Gem);
                        }
                    }

                    changed = emitted || changed;
                }
            }


            for (int r = Board.Rows - 1; r >= 0; r--)
            {
                for (int c = 0; c < Board.Columns; c++)
                {
                    GemElement gem = Board.Cells[r, c].Gem;
                    if (gem != null)
                    {
                        changed = gem.MCFall() || changed;
                    }
                }
            }

            // Consumers are checked only while droppers are active, and a consumption counts as a
            // change, so falling continues.
            if (Board.ActiveDropperCount > 0)
            {
                changed = EvaluateConsumers() || changed;
            }

            return changed;
        }

        /// <summary>
        /// Queues the widget and increments its count at its Board.Widgets index; a widget that
        /// isn't on this board throws.
        /// </summary>
        private void onWidgetTriggered(WidgetElement widget)
        {
            _pendingTriggeredWidgets.Push(widget);
            for (int i = 0; i < Board.Widgets.Length; ++i)
            {
                if (widget == Board.Widgets[i])
                {
                    TriggeredWidgets[i]++;
                    return;
                }
            }

            throw new System.Exception("in MCState.onWidgetTriggered(): couldn't find widget: " + widget.Widget.Name);
        }


        /// <summary>
        /// Prints the board as a grid. Non-container cells show the first letter of their type plus
        /// X, and container cells show two characters of the gem name, or XX when empty. Colours
        /// above Purple other than Inert are upper-cased, and RainbowBomb shows as RB.
        /// </summary>
        public void logBoard(string title = "", int logFileHandle = -2, bool verbose = false)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            if (title != string.Empty)
            {
                Logger.Inst.Write(title + "\n", logFileHandle);
            }

            // The counter modulo 1000 labels the grid, so a counter of 1234 prints 234.
            Logger.Inst.Write(_boardLogCounter % 1000 + "\t", logFileHandle);
            for (int c = 0; c < Board.Columns; ++c)
            {
                Logger.Inst.Write(c + ":\t", logFileHandle);
            }
            Logger.Inst.Write("\n", logFileHandle);

            for (int i = 0; i < Board.Rows; ++i)
            {
                for (int j = 0; j < Board.Columns; ++j)
                {

                    if (Board.Cells[i, j].CellType != CellType.Container)
                    {
                        string text = "" + Board.Cells[i, j].CellType;
                        _cellInfo[i][j] = text.Substring(0, 1) + "X";
                    }
                    else
                    {
                        GemElement gem = Board.Cells[i, j].Gem;

                        string s = gem == null ? "XX" : gem.Name;
                        string modifiers = string.Empty;
                        if (gem != null)
                        {
                            if (gem.Color > Match3.Color.Purple && gem.Color != Match3.Color.Inert)
                            {
                                s = s.ToUpper();
                                if (gem.Color == Match3.Color.RainbowBomb)
                                {
                                    s = "RB";
                                }
                            }

                            // Gem names need at least two characters; a shorter name makes
                            // Substring throw ArgumentOutOfRangeException.
                            _cellInfo[i][j] = s.Substring(0, 2);

                            // An Inert gem with an effect gets the last character of the effect's
                            // enum name appended.
                            if (gem.Color == Match3.Color.Inert && gem.Effect != Match3.GemEffect.None)
                            {
                                string effectText = gem.Effect.ToString();
                                _cellInfo[i][j] += effectText.Substring(effectText.Length - 1, 1);
                            }

                            // Verbose mode appends hit points per layer, so ice at 2 with a box at
                            // 1 gives i2b1.
                            if (verbose)
                            {
                                if (gem.Ice != null)
                                {
                                    modifiers += "i" + gem.Ice.HitPoints;
                                }
                                if (gem.Chain != null)
                                {
                                    modifiers += "c" + gem.Chain.HitPoints;
                                }
                                if (gem.Box != null)
                                {
                                    modifiers += "b" + gem.Box.HitPoints;
                                }
                                _cellInfo[i][j] += modifiers;
                            }
                        }
                        else
                        {
                            _cellInfo[i][j] = s;
                        }
                    }
                }

            }
            
            // Dig hit points and covered carpets are appended after the main pass, so they follow
            // any layer modifiers, as d3 and ct.
            if (verbose && Board.Relics != null)
            {
                for (int r = 0; r < Board.Relics.Length; ++r)
                {
                    RelicElement relic = Board.Relics[r];
                    for (int d = 0; d < relic.Digs.Length; ++d)
                    {
                        DigElement dig = relic.Digs[d];
                        _cellInfo[dig.Row][dig.Col] += "d" + dig.CurrentHP;
                        if (dig.CurrentHP != Board.Digs[dig.Row, dig.Col].CurrentHP)
                        {
                            UnityEngine.Debug.Log("asdfghj!!!");
                        }
                    }
                }
            }

            if (verbose && Board.Carpets != null)
            {
                for (int r = 0; r < Board.Rows; ++r)
                {
                    for (int c = 0; c < Board.Columns; ++c)
                    {
                        CarpetElement carpet = Board.Carpets[r, c];
                        if (carpet != null && carpet.Covered)
                        {
                            _cellInfo[r][c] += "ct";
                        }
                    }
                }
            }

            for (int i = 0; i < Board.Rows; ++i)
            {
                Logger.Inst.Write(i + ":\t", logFileHandle);
                for (int j = 0; j < Board.Columns; ++j)
                {
                    Logger.Inst.Write(_cellInfo[i][j] + "\t", logFileHandle);
                }

                Logger.Inst.Write("\n", logFileHandle);
            }

            Logger.Inst.Write("\n", logFileHandle);
            _boardLogCounter++;
        }

        /// <summary>
        /// Prints the remaining moves, then each goal amount. Colour goals are keyed by colour
        /// value and other goals by GoalType, and each is looked up through its goal index in
        /// GoalAmounts.
        /// </summary>
        public void logHud(string label = "Hud", int logFileHandle = -2)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            Logger.Inst.Write(label + ":\n", logFileHandle);
            Logger.Inst.Write("Moves: " + Board.Hud.Moves.Value, logFileHandle);

            if (Board.Hud.ColorToGoalIndex.Count > 0)
            {
                Logger.Inst.Write(" | Colors: ", logFileHandle);
            }
            foreach (KeyValuePair<int, int> data in Board.Hud.ColorToGoalIndex)
            {
                string colorText = ((Match3.Color)data.Key).ToString();
                Logger.Inst.Write(colorText + ": " + Board.Hud.GoalAmounts[data.Value].Value + ", ", logFileHandle);
            }

            if (Board.Hud.TypeToGoalIndex.Count > 0)
            {
                Logger.Inst.Write(" | Other Goals: ", logFileHandle);
            }
            foreach (KeyValuePair<GoalType, int> data in Board.Hud.TypeToGoalIndex)
            {
                string goalText = data.Key.ToString();
                Logger.Inst.Write(goalText + ": " + Board.Hud.GoalAmounts[data.Value].Value + ", ", logFileHandle);
            }

            Logger.Inst.Write("\n\n", logFileHandle);
        }

        /// <summary>
        /// Second.Row == -1 is tested first, and short-circuiting keeps the -1 from being used as a
        /// Cells index.
        /// </summary>
        private static bool isBombMove(ValidMove move, MCBoardState board)
        {
            return move.Second.Row == -1
                  || ((board.Cells[move.First.Row, move.First.Col].Gem != null && board.Cells[move.First.Row, move.First.Col].Gem.IsBomb)
                      || (board.Cells[move.Second.Row, move.Second.Col].Gem != null && board.Cells[move.Second.Row, move.Second.Col].Gem.IsBomb));
        }

        /// <summary>
        /// Triggers a carpet spread only when exactly one of the two cells is covered and the gem
        /// on the covered cell is a bomb. The spread is evaluated at second, in the direction from
        /// first to second, and applied at once. Board.Carpets must hold an element at both cells.
        /// </summary>
        private void CheckCarpetSwap(CellCoord first, CellCoord second)
        {
            if (((Board.Carpets[first.Row, first.Col].Covered && !Board.Carpets[second.Row, second.Col].Covered)
                    && (Board.HasGem(first.Row, first.Col) && Board.GetGemAt(first.Row, first.Col).IsBomb))
               || ((!Board.Carpets[first.Row, first.Col].Covered && Board.Carpets[second.Row, second.Col].Covered)
                   && Board.HasGem(second.Row, second.Col) && Board.GetGemAt(second.Row, second.Col).IsBomb))
            {
                Actions.EvaluateCarpetSpreadViaSwap(Board, second, first.GetDirection(second));
                ProcessActions();
            }
        }

        /// <summary>
        /// A merge is labelled in preference to a bomb; a plain swap gets empty parentheses.
        /// </summary>
        public void logMove(ValidMove move, string moveName = "Move", int logFileHandle = -2)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            bool bombMove = isBombMove(move, Board);

            bool mergeMove = move.Result.Type == MatchType.Merge;
            Logger.Inst.Write(moveName + ": [" + move.First.Row + ", " + move.First.Col + "]-> [" + move.Second.Row + ", " + move.Second.Col + "](" + (mergeMove ? "Merge" : (bombMove ? "Bomb" : string.Empty)) + ")\n\n", logFileHandle);
        }

        /// <summary>
        /// A newline comes before every numMovesPerLine-th move, starting at move 0, so with 4 per
        /// line, moves 0, 4 and 8 begin new lines. A value of zero throws DivideByZeroException.
        /// </summary>
        public static void logMoves(ValidMoveList moveList, MCBoardState board, int numMovesPerLine, int logFileHandle = -2)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            Logger.Inst.Write("AvailableMoves:\n", logFileHandle);
            bool bombMove = false;
            for (int j = 0; j < moveList.Moves.Count; ++j)
            {
                if (j % numMovesPerLine == 0)
                {
                    Logger.Inst.Write("\n", logFileHandle);
                }
                ValidMove move = moveList.Moves[j];
                bombMove = false;
                bombMove = isBombMove(move, board);

                Logger.Inst.Write(j + ": [" + move.First.Row + ", " + move.First.Col + "]-> [" + move.Second.Row + ", " + move.Second.Col + "](" + (bombMove ? "Bomb" : string.Empty) + "), ", logFileHandle);
            }

            Logger.Inst.Write("\n", logFileHandle);
        }

        /// <summary>
        /// Shares _boardLogCounter with logBoard, so both advance the same label; it writes through
        /// Logger without a file handle.
        /// </summary>
        public void logBoardLocks(BoardState board)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            Logger.Inst.Write(_boardLogCounter + "\t");
            for (int c = 0; c < board.Columns; ++c)
            {
                Logger.Inst.Write(c + ":\t");
            }
            Logger.Inst.Write("\n");

            for (int i = 0; i < board.Rows; ++i)
            {
                Logger.Inst.Write(i + ":\t");
                for (int j = 0; j < board.Columns; ++j)
                {

                    if (board.Cells[i, j].CellType != CellType.Container)
                    {
                        string text = "" + board.Cells[i, j].CellType;
                        Logger.Inst.Write(text.Substring(0, 1) + "X\t");
                    }
                    else
                    {
                        string s = board.Cells[i, j].Gem == null ? "XX" : board.Cells[i, j].Gem.Name;
                        Logger.Inst.Write(s.Substring(0, 2) + "\t");
                    }
                }

                Logger.Inst.Write("\n");
            }

            Logger.Inst.Write("\n\n");
            _boardLogCounter++;
        }

        /// <summary>
        /// Prints only the first letter of each cell's type, without gems.
        /// </summary>
        public void logBoardStructure(MCBoardState board)
        {
            if (!Logger.Inst.IsDebugMode)
            {
                return;
            }

            Logger.Inst.Write("\t");
            for (int c = 0; c < board.Columns; ++c)
            {
                Logger.Inst.Write(c + ":\t");
            }
            Logger.Inst.Write("\n");

            for (int i = 0; i < board.Rows; ++i)
            {
                Logger.Inst.Write(i + ":\t");
                for (int j = 0; j < board.Columns; ++j)
                {
                    string text = "" + board.Cells[i, j].CellType;
                    Logger.Inst.Write(text.Substring(0, 1) + "\t");
                }
                Logger.Inst.Write("\n");
            }

            Logger.Inst.Write("\n\n");
        }

        /// <summary>
        /// Runs one full fall sequence as a real move, not lookahead, and logs the board before and
        /// after it.
        /// </summary>
        public void FallDebug()
        {
            logBoard();
            doFallSequence(false);
            logBoard();
        }

        /// <summary>
        /// Flags every cell, then runs a single detect-and-apply pass like doFallSequence's,
        /// without falling or widgets. Targets of applied matches are unflagged in
        /// _fallChangedIndices instead of being marked in _alreadyEvaluated, so a later result is
        /// skipped only when its own start cell was a target.
        /// </summary>
        public void CheckDynamicMatchesDebug()
        {
            logBoard();
            bool anyChanged = true;

            for (int r = 0; r < Board.Rows; r++)
            {
                for (int c = 0; c < Board.Columns; ++c)
                {
                    _fallChangedIndices[r][c] = true;
                }
            }

            for (int r = 0; r < Board.Rows; r++)
            {
                for (int c = 0; c < Board.Columns; ++c)
                {
                    if (_fallChangedIndices[r][c])
                    {
                        MoveResult result = Match3Data.Evaluator.CheckForDynamicMatch(Board, r, c);
                        if (result != null)
                        {
                            addResult(result, new CellCoord() { Row = r, Col = c });
                            anyChanged = true;
                        }
                    }
                }
            }

            for (int i = 10; i >= 0; --i)
            {
                int numOfThisTarget = _moveResultList[i].Count;
                for (int j = 0; j < numOfThisTarget; ++j)
                {
                    MoveResult result = _moveResultList[i][j];
                    CellCoord startPoint = _moveResultStartPoints[i][j];
                    int numTargets = result.TargetCount;

                    if (!_fallChangedIndices[startPoint.Row][startPoint.Col])
                    {
                        continue;
                    }

                    Actions.MCEvaluateDynamicMatch(Board, result);

                    // cancel fall if the match(es) don't trigger an action
                    anyChanged = ProcessActions() || anyChanged;

                    for (int k = 0; k < numTargets; ++k)
                    {
                        _fallChangedIndices[result.Targets[k].Row][result.Targets[k].Col] = false;
                    }
                }

                if (numOfThisTarget > 0)
                {
                    clearResults(i);
                }
            }

            Board.UpdateConnectivity();
            logBoard();
        }
    }
}

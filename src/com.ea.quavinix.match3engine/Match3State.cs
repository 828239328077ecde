/*
 * Runs the turn-by-turn state machine of a match-3 level, from startup through the player's moves,
 * shuffles, boosts, widget triggers and the end-of-game finale. SetPhase applies a phase at once
 * and may chain into further phases. SetPendingPhase instead queues a phase, and SimulationUpdate
 * applies it only after the board has stayed static with its visuals complete for more than three
 * updates in a row. Board events (dynamic matches, consumption, widget changes) reset that settle
 * count, feed an ActionList, and hand it to ProcessActionsEvent listeners. The caller must call
 * StartGame, then OnGameStartComplete, then SimulationUpdate every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class Match3State : DisposableObject
    {
        /// <summary>
        /// IsEndOfGameInProcess compares these values as integers, so every member declared from
        /// PrepForEndgame onward, including ExtraMovesPurchased and Disposed, counts as
        /// end-of-game; reordering the enum changes that check.
        /// </summary>
        public enum PlayPhase
        {
            None,
            Startup,
            PregamePowerups,

            WaitingForStaticMove,
            WaitingForDynamicMove,

            PrepForShuffle,
            ProcessingShuffle,
            EndOfShuffle,

            StartSlingshotBoost,
            ExecuteSlingshotBoost,

            StartShuffleBoost,

            WidgetTriggered,
            PrepForWidget,
            ProcessingWidget,
            EndOfWidget,

            PrepForEndgame,
            LastChanceBeforeEndGame,
            ShowOutroBanner,
                                                            
            FinaleExplodeExisting,
            FinaleExplodeExistingNormal,
            FinaleExplodeExistingRainbow,
            FinaleGrantBombs,

            ReadyForEndgame,

            EndWin, EndLoseOutOfMoves, EndLoseOutOfTime, EndLoseOutOfShuffles,

            ExtraMovesPurchased,
            Disposed
        }        

        public BoardModel Model { get; private set; }
        public Match3.Difficulty Difficulty { get; private set; }
        public BoardState Board { get; private set; }

        public bool PreviouslyBeaten { get; private set; }
        public int PreviousStars { get; private set; }

        public List<Match3.Color> PregamePowerups { get; private set; }
        public bool SkipFinale { get; private set; }

        /// <summary>
        /// Current phase. It is assigned before SetPhase runs the phase's switch case, so observers
        /// also see short-lived phases that immediately chain into others.
        /// </summary>
        public ObservableValue<PlayPhase> Phase { get; private set; }
        /// <summary>
        /// Phase queued by SetPendingPhase. SimulationUpdate applies it and then clears it to None
        /// once the board has settled; None means nothing is queued.
        /// </summary>
        public ObservableValue<PlayPhase> PendingPhase { get; private set; }
        /// <summary>
        /// Example: FinaleGrantBombs, EndWin and Disposed all return true, and WaitingForStaticMove
        /// returns false.
        /// </summary>
        public bool IsEndOfGameInProcess { get { return (int)Phase.Value >= (int)PlayPhase.PrepForEndgame; } }

        /// <summary>
        /// Widget whose trigger is being processed; set in PrepForWidget and cleared in
        /// EndOfWidget.
        /// </summary>
        private WidgetElement _widgetInProcess;
        /// <summary>
        /// Number of automatic shuffles in the current run. PrepForShuffle reports out-of-shuffles
        /// once this reaches 3.
        /// </summary>
        private int _consecutiveShuffleCount;
        /// <summary>
        /// Consecutive SimulationUpdate calls in which the board was static and visuals were
        /// complete; pending phases and automatic transitions fire only when it exceeds 3.
        /// </summary>
        private int _boardSettleCount;

        /// <summary>
        /// Widgets that raised WidgetPendingEvent but have not yet triggered.
        /// </summary>
        List<WidgetElement> _pendingWidgets = new List<WidgetElement>();
        /// <summary>
        /// Triggered widgets waiting to be processed; a stack, so the most recently triggered
        /// widget is popped first in PrepForWidget.
        /// </summary>
        Stack<WidgetElement> _triggeredWidgets = new Stack<WidgetElement>();
        
        /// <summary>
        /// True while any widget is pending, triggered or in process, or while end-of-game is under
        /// way.
        /// </summary>
        public bool AreMovesRestricted { get { return _triggeredWidgets.Count > 0 || _pendingWidgets.Count > 0 || _widgetInProcess != null || IsEndOfGameInProcess; } }

        /// <summary>
        /// Invoked by SimulationUpdate only when the board phase is Static, and without a null
        /// check, so it must be assigned before such an update runs.
        /// </summary>
        public delegate bool CheckVisualsCompleteHandler();
        public CheckVisualsCompleteHandler CheckVisualsComplete { get; set; }

        public ValidMoveList MoveList { get; private set; }
        public ValidMove Move { get; private set; }

        public ActionList Actions { get; private set; }

        public int TotalMovesMade { get; private set; }
        public int TotalSlingshotBoost { get; private set; }
        public int TotalShuffleBoost { get; private set; }
        public int TotalExtraMovesPackages { get; private set; }
        public int CoinsFromStars { get; private set; }

        /// <summary>
        /// Receives the shared ActionList plus whether the actions came from a move made during
        /// WaitingForStaticMove.
        /// </summary>
        public event System.Action<ActionList, bool> ProcessActionsEvent;

        /// <summary>
        /// Builds the board state from the model. Event handlers are not attached here; that
        /// happens in OnGameStartComplete.
        /// </summary>
        public Match3State(BoardModel board, Match3.Difficulty difficulty)
        {
            Model = board;
            Difficulty = difficulty;
            Board = new BoardState(board, difficulty, -1);
            Phase = new ObservableValue<PlayPhase>();
            PendingPhase = new ObservableValue<PlayPhase>();

            MoveList = new ValidMoveList();
            Actions = new ActionList();

            TotalMovesMade = 0;
            TotalSlingshotBoost = 0;
            TotalShuffleBoost = 0;
            TotalExtraMovesPackages = 0;

            // The pending phase is cleared before SetPhase(None) so that no queued transition
            // exists before StartGame.
            PendingPhase.Value = PlayPhase.None;            
            SetPhase(PlayPhase.None);
        }

        /// <summary>
        /// Undoes the subscriptions made in OnGameStartComplete. It must walk Board.Widgets before
        /// Board is disposed and set to null below.
        /// </summary>
        protected override void CustomDispose()
        {                          
            Board.DynamicMatchEvent -= OnDynamicMatch;
            Board.ConsumptionEvent -= OnConsumption;
                      
            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetPendingEvent -= OnWidgetPending;
                widget.WidgetTriggeredEvent -= OnWidgetTriggered;
                widget.WidgetFinishedEvent -= OnWidgetComplete;
            }
            

            MoveList.Dispose();
            MoveList = null;
            Move = null;

            Actions.Reset();
            Actions = null;

            Board.Dispose();
            Board = null;
            Model = null;

            // Setting Disposed last makes any later SimulationUpdate return at once instead of
            // touching the nulled Board.
            SetPhase(PlayPhase.Disposed);
        }

        /// <summary>
        /// Records the previous results and finale option, queues pregame powerup actions on the
        /// shared ActionList, and enters Startup. The queued actions are only sent to listeners
        /// when the PregamePowerups phase runs.
        /// </summary>
        public void StartGame(bool previouslyBeaten, int previousStars, List<Match3.Color> pregamePowerups, bool skipFinale)
        {
            PreviouslyBeaten = previouslyBeaten;
            PreviousStars = previousStars;
            PregamePowerups = pregamePowerups;
            SkipFinale = skipFinale;

            if(pregamePowerups != null && pregamePowerups.Count > 0)
            {
                Actions.EvaluatePregamePowerups(Board, pregamePowerups);
            }
            SetPhase(PlayPhase.Startup);
        }

        /// <summary>
        /// Merges in another result without ever lowering the record: beaten becomes true if either
        /// value is true, and stars take the higher value. Example: PreviousStars 2 with stars 1
        /// stays 2. A higher PreviousStars reduces what CalculateCoinsFromStars pays.
        /// </summary>
        public void TryApplyPreviousGameResults(bool beaten, int stars)
        {
            PreviouslyBeaten = PreviouslyBeaten || beaten;
            PreviousStars = Mathf.Max(PreviousStars, stars);
        }

        /// <summary>
        /// Attaches board and widget handlers, starts the board simulation and runs
        /// PregamePowerups, which queues WaitingForStaticMove for after the board settles.
        /// </summary>
        public void OnGameStartComplete()
        {                                   
            Board.DynamicMatchEvent           += OnDynamicMatch;
            Board.ConsumptionEvent            += OnConsumption;
                      
            foreach (WidgetElement widget in Board.Widgets)
            {
                widget.WidgetPendingEvent   += OnWidgetPending;
                widget.WidgetTriggeredEvent += OnWidgetTriggered;
                widget.WidgetFinishedEvent  += OnWidgetComplete;
            }

            // Handlers are attached before the simulation begins, so events raised by the first
            // simulated steps are not missed.
            Board.BeginSimulation();
            SetPhase(PlayPhase.PregamePowerups);
        }

        /// <summary>
        /// Called once the post-game visuals end. A winner goes into the finale bomb loop after a
        /// 0.5 second delay; any other result queues ReadyForEndgame.
        /// </summary>
        public void OnPostGameVisualsComplete()
        {
            if (Board.Hud.State == HudState.PlayState.Winner)
            {
                Updater.ExecuteDelayed(() => { SetPhase(PlayPhase.FinaleExplodeExisting); }, 0.5f);          
            }
            else
            {
                SetPendingPhase(PlayPhase.ReadyForEndgame);
            }
        }
        
        /// <summary>
        /// Advances the board, updates the settle count, then either applies a queued phase or
        /// decides automatic transitions: widget processing, entering end-of-game, or moving from
        /// dynamic back to static play.
        /// </summary>
        public void SimulationUpdate(float timeDelta)
        {
            if(Phase.Value == PlayPhase.Disposed)
            {
                return;
            }

            Board.UpdateSimulation(timeDelta);
            
            // Any update in which the board is not static or visuals are unfinished resets the
            // count, so only an unbroken run of settled updates counts.
            if(Board.Phase == BoardState.StatePhase.Static && CheckVisualsComplete())
            {
                ++_boardSettleCount;
            }
            else
            {
                if(_boardSettleCount != 0)
                {
                    Log.Show(Log.MATCH3_STATE_CHANNEL, $"% BS RESET (LAST:{_boardSettleCount})");
                }
                _boardSettleCount = 0;
            }

            // The transition needs a fourth consecutive settled update and no dynamic match
            // candidates still being checked.
            if(_boardSettleCount > 3 && !Board.DynamicChecker.HasPendingCandidates)
            {
                // Queued phases take priority and are applied even during end-of-game, which lets
                // the finale loop advance through its pending steps.
                if(PendingPhase.Value != PlayPhase.None)
                {
                    Log.Show(Log.MATCH3_STATE_CHANNEL, $"<< PENDING: {PendingPhase.Value}, BS:{_boardSettleCount}");
                    PlayPhase nextPhase = PendingPhase.Value;
                    PendingPhase.Value = PlayPhase.None;
                    SetPhase(nextPhase);
                }
                else if (!IsEndOfGameInProcess)
                {
                    // Triggered widgets are handled before the end-of-game check, so a widget
                    // triggered by the last move is processed first.
                    if (_triggeredWidgets.Count > 0)
                    {
                        SetPendingPhase(PlayPhase.WidgetTriggered);
                    }
                    else if(Board.Hud.IsEndOfGame)
                    {
                        // Guard against re-entering end-of-game. A forced win skips PrepForEndgame
                        // and LastChanceBeforeEndGame and goes directly to ReadyForEndgame.
                        if ((int)Phase.Value < (int)PlayPhase.PrepForEndgame)
                        {
                            if (Board.Hud.ForceWinSet)
                            {
                                SetPhase(PlayPhase.ReadyForEndgame);
                            }
                            else
                            {
                                SetPhase(PlayPhase.PrepForEndgame);
                            }
                        }
                    }
                    else if (Phase.Value == PlayPhase.WaitingForDynamicMove)
                    {
                        SetPhase(PlayPhase.WaitingForStaticMove);
                    }
                }
            }
        }

        /// <summary>
        /// Only queues the phase. SetPhase has no case for StartSlingshotBoost, so the board then
        /// waits for ExecuteSlingshot or CancelBoost.
        /// </summary>
        public void StartSlingshotBoost()
        {
            SetPendingPhase(PlayPhase.StartSlingshotBoost);
        }

        /// <summary>
        /// Counts and reports the boost, spends one Hud slingshot charge, and sends the slingshot
        /// actions to listeners before making the board dynamic through ExecuteSlingshotBoost.
        /// </summary>
        public void ExecuteSlingshot(GemElement gem)
        {
            TotalSlingshotBoost++;

            HugoPlayerDataManager.NotifySlingShotBoostUsed();

            Board.Hud.SlingshotBoosts.Value--;

            Actions.EvaluateSlingshot(Board, gem);
            ProcessActions(false);

            SetPhase(PlayPhase.ExecuteSlingshotBoost);
        }

        public void StartShuffleBoost()
        {
            SetPendingPhase(PlayPhase.StartShuffleBoost);
        }

        /// <summary>
        /// Spends one Hud shuffle charge and shuffles the board through PerformShuffle.
        /// </summary>
        public void ExecuteBoostShuffle()
        {
            // PrepForShuffle increments this to 0, so after a boost shuffle the full three
            // automatic reshuffles are still available before out-of-shuffles is reported.
            _consecutiveShuffleCount = -1;
            TotalShuffleBoost++;

            HugoPlayerDataManager.NotifyShuffleBoostUsed();

            Board.Hud.ShuffleBoosts.Value--;

            PerformShuffle();
        }

        /// <summary>
        /// Returns to static play, which runs FindMoves again and so refreshes MoveList.
        /// </summary>
        public void CancelBoost()
        {
            SetPhase(PlayPhase.WaitingForStaticMove);
        }

        /// <summary>
        /// Shuffles the board once here, then PrepForShuffle applies its own counted shuffle.
        /// </summary>
        public void PerformShuffle()
        {
            BoardShuffler.Shuffle(Board);
            SetPhase(PlayPhase.PrepForShuffle);
        }

        /// <summary>
        /// Applies a phase and runs its entry step right away. Several cases call SetPhase
        /// recursively, so one call can pass through several phases, such as WaitingForStaticMove
        /// to PrepForShuffle to ProcessingShuffle.
        /// </summary>
        protected void SetPhase(PlayPhase phase)
        {
            Log.Show(Log.MATCH3_STATE_CHANNEL, $"** PHASE: {phase} BS:{_boardSettleCount}");

            Phase.Value = phase;
            switch (phase)
            {
                case PlayPhase.None:
                    break;

                case PlayPhase.Startup:
                    break;
                    
                // Sends the actions queued by StartGame's pregame powerups, if there are any, then
                // waits for the board to settle before normal play starts.
                case PlayPhase.PregamePowerups:
                    if(Actions.Actions.Count > 0)
                    {
                        ProcessActions(false);
                    }
                    SetPendingPhase(PlayPhase.WaitingForStaticMove);
                    break;

                case PlayPhase.WaitingForDynamicMove:
                    break;

                // Fills MoveList with the available static moves; TryStartMove looks moves up
                // there in this phase. With no moves and the game still running, it starts a new
                // automatic shuffle run from a count of 0.
                case PlayPhase.WaitingForStaticMove:
                    Match3Data.Evaluator.FindMoves(Board, MoveList);
                    if (!MoveList.HasMoves && !Board.Hud.IsEndOfGame)
                    {
                        _consecutiveShuffleCount = 0;
                        SetPhase(PlayPhase.PrepForShuffle);                        
                    }
                    break;          
                    
                case PlayPhase.ExecuteSlingshotBoost:
                    Board.SetPhase(BoardState.StatePhase.Dynamic);
                    SetPendingPhase(PlayPhase.WaitingForDynamicMove);
                    break;

                // Example: starting from 0, the count becomes 1, 2 and 3 over three unsuccessful
                // shuffles, and the fourth entry reports out-of-shuffles while the phase stays
                // PrepForShuffle.
                case PlayPhase.PrepForShuffle:                    
                    if (_consecutiveShuffleCount == 3)
                    {
                        Board.Hud.NotifyOutOfShuffles();
                    }
                    else
                    {
                        _consecutiveShuffleCount++;
                        BoardShuffler.Shuffle(Board);
                        SetPhase(PlayPhase.ProcessingShuffle);
                    }
                    break;                
                
                case PlayPhase.ProcessingShuffle:
                    break;

                // Reached through OnShuffleComplete. It checks the shuffled board and either
                // resumes play or reshuffles; either next phase is applied on the next frame
                // rather than inside this call.
                case PlayPhase.EndOfShuffle:
                    Match3Data.Evaluator.FindMoves(Board, MoveList);
                    if (MoveList.HasMoves)
                    {                                                
                        Updater.ExecuteNextFrame(() => { SetPhase(PlayPhase.WaitingForStaticMove); });
                    }
                    else
                    {                        
                        Updater.ExecuteNextFrame(() => { SetPhase(PlayPhase.PrepForShuffle); });
                    }
                    break;

                case PlayPhase.WidgetTriggered:
                    _boardSettleCount = 0;  //reset to ensure pending transition is triggered after Widget trigger visuals
                    SetPendingPhase(PlayPhase.PrepForWidget);
                    break;
                  

                // Takes the most recently triggered widget, sends its actions, and waits in
                // ProcessingWidget until that widget raises WidgetFinishedEvent.
                case PlayPhase.PrepForWidget:
                    _widgetInProcess = _triggeredWidgets.Pop();
                    Actions.EvaluateWidgetTrigger(Board, _widgetInProcess);
                    ProcessActions(false);
                    SetPhase(PlayPhase.ProcessingWidget);
                    break;

                case PlayPhase.ProcessingWidget:
                    break;

                // Sets the phase to WaitingForDynamicMove before clearing the widget, and
                // AreMovesRestricted stays true until the clear below.
                case PlayPhase.EndOfWidget:
                    Board.SetPhase(BoardState.StatePhase.Dynamic);
                    SetPhase(PlayPhase.WaitingForDynamicMove);
                    _widgetInProcess = null;
                    break;

                // Waits for the board to settle once more before the final end-of-game check.
                case PlayPhase.PrepForEndgame:
                    SetPendingPhase(PlayPhase.LastChanceBeforeEndGame);
                    break;

                // If the Hud no longer reports end-of-game by the time the board settles, play
                // goes back to static moves; otherwise the win is checked and the outro banner
                // shown.
                case PlayPhase.LastChanceBeforeEndGame:
                    if (Board.Hud.IsEndOfGame)
                    {
                        Board.Hud.CheckForWin();
                        SetPhase(PlayPhase.ShowOutroBanner);
                    }
                    else
                    {
                        SetPhase(PlayPhase.WaitingForStaticMove);
                    }
                    break;

                case PlayPhase.ShowOutroBanner:
                    Board.Hud.CheckForWin();
                    break;

                case PlayPhase.ExtraMovesPurchased:
                    TotalExtraMovesPackages++;
                    SetPhase(PlayPhase.WaitingForStaticMove);
                    break;

                // Each finale step picks one action in priority order: skip, explode normal bombs,
                // explode rainbow bombs, turn remaining moves into bombs, or finish. The three
                // action steps queue a return here, so the loop repeats after each settle until it
                // reaches ReadyForEndgame.
                case PlayPhase.FinaleExplodeExisting:
                    if(SkipFinale)
                    {
                        SetPhase(PlayPhase.ReadyForEndgame);
                    }
                    else if(CheckUnblockedBombsExist(false))
                    {
                        SetPhase(PlayPhase.FinaleExplodeExistingNormal);
                    }
                    else if (CheckUnblockedBombsExist(true))
                    {
                        SetPhase(PlayPhase.FinaleExplodeExistingRainbow);
                    }
                    else if(Board.Hud.Moves.Value > 0)
                    {
                        SetPhase(PlayPhase.FinaleGrantBombs);
                    }
                    else
                    {
                        SetPhase(PlayPhase.ReadyForEndgame);
                    }
                    break;

                case PlayPhase.FinaleExplodeExistingNormal:
                    Actions.EvaluateFinaleExplodeBombs(Board, false, !PreviouslyBeaten);
                    ProcessActions(false);
                    SetPendingPhase(PlayPhase.FinaleExplodeExisting);
                    Board.SetPhase(BoardState.StatePhase.Dynamic); //allow visuals to process while waiting for other pending condition
                    break;

                case PlayPhase.FinaleExplodeExistingRainbow:
                    Actions.EvaluateFinaleExplodeBombs(Board, true, !PreviouslyBeaten);
                    ProcessActions(false);
                    SetPendingPhase(PlayPhase.FinaleExplodeExisting);
                    Board.SetPhase(BoardState.StatePhase.Dynamic); //allow visuals to process while waiting for other pending condition
                    break;

                case PlayPhase.FinaleGrantBombs:
                    Actions.EvaluateFinaleGrantBombs(Board);
                    ProcessActions(false);
                    SetPendingPhase(PlayPhase.FinaleExplodeExisting);
                    Board.SetPhase(BoardState.StatePhase.Dynamic); //allow visuals to process while waiting for other pending condition
                    break;

                // StartEndOfGame replaces this phase with the final result phase.
                case PlayPhase.ReadyForEndgame:
                    StartEndOfGame();
                    break;
            }
        }

        /// <summary>
        /// Resetting the settle count means a queued phase always waits for at least four fresh
        /// settled updates, even if the board was already settled.
        /// </summary>
        protected void SetPendingPhase(PlayPhase requested)
        {
            PendingPhase.Value = requested;
            _boardSettleCount = 0;
            Log.Show(Log.MATCH3_STATE_CHANNEL, $">> PENDING: {PendingPhase.Value}");
        }
                
        /// <summary>
        /// Skipped when nobody listens; the ActionList is not reset here.
        /// </summary>
        protected void ProcessActions(bool isStaticMove)
        {           
            if(ProcessActionsEvent != null)
            {
                ProcessActionsEvent(Actions, isStaticMove);
            }
        }

        /// <summary>
        /// Looks up or evaluates the requested swap or double tap and returns true only if a move
        /// is found and allowed. A found move is locked on the board until OnCompleteMove.
        /// </summary>
        public bool TryStartMove(CellCoord first, CellCoord second, bool isDoubleTap)
        {
            // Fires for every swap attempt, before any checks, including swaps rejected below.
            if (!isDoubleTap)
            {
               FunnelAnalyticsManager.FireFunnelEvent("01500_match_swap");
            }

            // Refused both when the Hud reports end-of-game and once the end-of-game phases have
            // begun.
            if (Board.Hud.IsEndOfGame || IsEndOfGameInProcess) return false;

            // Static play uses the MoveList computed on entry to WaitingForStaticMove; any other
            // phase evaluates the live board directly.
            if (Phase.Value == PlayPhase.WaitingForStaticMove)
            {
                if(isDoubleTap)
                {
                    Move = MoveList.FindDoubleTapMove(first);
                }
                else
                {
                    // Any carpet spread is evaluated and sent to listeners before the move is
                    // looked up, so it happens even when the swap turns out to be invalid.
                    if (Board.Model.UseCarpet)
                    {
                        CheckCarpetSwap(first, second);
                    }
                    Move = MoveList.FindMove(first, second);
                }               
            }
            else
            {
                if (isDoubleTap)
                {
                    Move = Match3Data.Evaluator.EvaluateDynamicDoubleTap(Board, first.Row, first.Col);
                }
                else
                {
                    if (Board.Model.UseCarpet)
                    {
                        CheckCarpetSwap(first, second);
                    }
                    Move = Match3Data.Evaluator.EvaluateDynamicSwap(Board, first, second);
                }
            }

            // While a tutorial step dialog is active, the move is kept only if every listed step
            // cell equals the move's first or second cell. Example: steps (2,3) and (2,4) accept a
            // swap of (2,3) with (2,4), but any other step cell rejects it. An empty step list
            // accepts any move.
            var dlg = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();
            if (dlg != null && dlg.gameObject.activeInHierarchy && Move != null)
            {
                var moves = dlg.GetStepMatches().Moves;
                bool newMovesMatch = moves.Count == 0 ? true : false;

                foreach (var move in moves)
                {
                    if (move.Col == Move.First.Col && move.Row == Move.First.Row)
                    {
                        newMovesMatch = true;
                        continue;
                    }

                    if (move.Col == Move.Second.Col && move.Row == Move.Second.Row)
                    {
                        newMovesMatch = true;
                        continue;
                    }

                    newMovesMatch = false;
                    break;
                }

                if (!newMovesMatch)
                {
                    Move = null;
                }
            }

            // Locked here and unlocked at the start of OnCompleteMove.
            if (Move != null)
            {
                Move.LockForSwap(Board);
            }

            return (Move != null);
        }

        /// <summary>
        /// Requires the Move found by a successful TryStartMove. It spends one Hud move, turns the
        /// move into actions, and puts the board into dynamic play.
        /// </summary>
        public void OnCompleteMove()
        {          
            Move.UnlockForSwap(Board);
            Board.Hud.Moves.Value--;

            TotalMovesMade++;

            // Actions are evaluated before Move is cleared below, because they are built from it.
            Actions.Evaluate(Board, Move);

            // The board is about to change, so the static move list is cleared; it is rebuilt the
            // next time WaitingForStaticMove is entered.
            MoveList.Reset();
            Move = null;
            
            //process all actions thus far
            ProcessActions(Phase.Value == PlayPhase.WaitingForStaticMove); 
            
            //put Match3 board into dynamic mode
            Board.SetPhase(BoardState.StatePhase.Dynamic);
                        
            SetPhase(PlayPhase.WaitingForDynamicMove);

            // Runs after the phase change, so any tutorial follow-up starts in dynamic play.
            OnDynamicMoveComplete();
        }

        /// <summary>
        /// While a tutorial step dialog is active, it plays the next tutorial step when the current
        /// step still lists moves; otherwise it calls OnFTUEComplete.
        /// </summary>
        private void OnDynamicMoveComplete()
        {
            var dlg = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();

            //Are we running FTUE.
            if (dlg != null && dlg.gameObject.activeInHierarchy)            
            {
                var moves = dlg.GetStepMatches().Moves;
                bool ftueIsMoreSteps = moves.Count > 0 ? true : false;
                
                if (ftueIsMoreSteps)
                {
                    GlobalGameDataManager.PlayNextStepFTUEDialog(Model.FTUEStep, OnFTUEComplete);
                }            
                else
                {
                    OnFTUEComplete();
                }
            }
        }

        public void OnFTUEComplete()
        {
        }

        /// <summary>
        /// The spawn point must be set before OnCompleteMove, which evaluates the move and then
        /// clears Move.
        /// </summary>
        public void OnCompleteMergeMove(CellCoord dest)
        {
            Move.Result.SpawnPoint = dest;
            OnCompleteMove();
        }     

        public void OnShuffleComplete()
        {
            SetPhase(PlayPhase.EndOfShuffle);
        }

        /// <summary>
        /// The Hud is told first, so ExtraMovesPurchased counts the package and returns to static
        /// play with the new moves in place.
        /// </summary>
        public void OnExtraMovesPurchased(int extraMoves)
        {
            Board.Hud.NotifyContinueGame(extraMoves);
            SetPhase(PlayPhase.ExtraMovesPurchased);
        }

        /// <summary>
        /// Handles a match made while the board is moving: the match's actions are sent to
        /// listeners and the board stays dynamic.
        /// </summary>
        private void OnDynamicMatch(MoveResult match)
        {
            Log.Show(Log.MATCH3_STATE_CHANNEL, "** DYNAMIC MATCH **");
            _boardSettleCount = 0;  //super-safety valve : consider the state unstable if there is a dynamic match

            Actions.EvaluateDynamicMatch(Board, match);
            ProcessActions(false);
            Board.SetPhase(BoardState.StatePhase.Dynamic);
                        
            // A match during static play switches to dynamic play. SimulationUpdate moves back to
            // static play after the board settles.
            if (Phase.Value == PlayPhase.WaitingForStaticMove)
            {                
                SetPhase(PlayPhase.WaitingForDynamicMove);
            }
        }

        private void OnConsumption(CellElement cell)
        {
            _boardSettleCount = 0;  //safety valve: consider the state unstable if there are dynamic events
            Actions.EvaluateConsumption(Board, cell);
            ProcessActions(false);
        }
        
        /// <summary>
        /// A pending widget makes AreMovesRestricted true until it triggers.
        /// </summary>
        private void OnWidgetPending(WidgetElement widget)
        {
            _boardSettleCount = 0; //disable pending transitions until after widget is processed.
            _pendingWidgets.Add(widget);
        }

        /// <summary>
        /// Moves the widget from the pending list to the triggered stack. The next settled
        /// SimulationUpdate queues WidgetTriggered.
        /// </summary>
        private void OnWidgetTriggered(WidgetElement widget)
        {
            _boardSettleCount = 0; //disable pending transitions until after widget is processed.
            _pendingWidgets.Remove(widget);
            _triggeredWidgets.Push(widget);
        }

        /// <summary>
        /// Ends widget processing whatever the current phase is.
        /// </summary>
        private void OnWidgetComplete(WidgetElement widget)
        {
            SetPhase(PlayPhase.EndOfWidget);
        }
        
        /// <summary>
        /// When the first cell is carpeted, the second is not, and the first gem is a bomb, the
        /// carpet is spread onto the second cell in the direction from first to second.
        /// </summary>
        private void CheckCarpetSwap(CellCoord first, CellCoord second)
        {
            if (Board.Carpets[first.Row, first.Col].Covered && !Board.Carpets[second.Row, second.Col].Covered && Board.GetGemAt(first.Row, first.Col).IsBomb)
            {
                Actions.EvaluateCarpetSpreadViaSwap(Board, second, first.GetDirection(second));
                ProcessActions(false);
            }
        }

        /// <summary>
        /// Scans the board row by row and returns true at the first bomb of the requested kind
        /// (rainbow or not) that has no blocker and is not already pending destruction.
        /// </summary>
        private bool CheckUnblockedBombsExist(bool processRainbows)
        {
            for (int row = 0; row < Board.Rows; ++row)
            {
                for (int col = 0; col < Board.Columns; ++col)
                {
                    GemElement gem = Board.TryGetGemAt(row, col);
                    if(gem != null && gem.Data.IsBomb)
                    {
                        if(gem.TryGetNextBlocker() == null)
                        {
                            if(!gem.IsPendingDestruction)
                            {
                                if(gem.Data.IsRainbowBomb && processRainbows)
                                {
                                    return true;
                                }
                                else if (!gem.Data.IsRainbowBomb && !processRainbows)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the Hud's result onto the final phase; only a win calculates coins. A Hud state not
        /// listed here leaves the phase at ReadyForEndgame.
        /// </summary>
        private void StartEndOfGame()
        {
            Log.Show(Log.MATCH3_STATE_CHANNEL, $"**** End of Game: {Board.Hud.State}");
            switch (Board.Hud.State)
            {
                case HudState.PlayState.Winner:
                    CoinsFromStars = CalculateCoinsFromStars();
                    SetPhase(PlayPhase.EndWin);
                    break;
                case HudState.PlayState.OutOfMoves:
                    SetPhase(PlayPhase.EndLoseOutOfMoves);
                    break;
                case HudState.PlayState.OutOfTime:
                    SetPhase(PlayPhase.EndLoseOutOfTime);
                    break;
                case HudState.PlayState.OutOfShuffles:
                    SetPhase(PlayPhase.EndLoseOutOfShuffles);
                    break;
            }
        }

        public void DevOnlyForceWin()
        {
            Board.Hud.DevOnlyForceWin();
        }

        public void DevOnlyForceLose()
        {
            Board.Hud.DevOnlyForceLose();
        }

        /// <summary>
        /// Pays for each star tier newly reached in this game. Example: PreviousStars 1 with 3
        /// stars now pays silver plus gold coins; PreviousStars 3 pays nothing.
        /// </summary>
        public int CalculateCoinsFromStars()
        {
            int coins = 0;

            if(PreviousStars < 1 && Board.Hud.Stars.Value >= 1)
            {
                coins += Match3Data.Global.BronzeStarCoins;
            }
            if (PreviousStars < 2 && Board.Hud.Stars.Value >= 2)
            {
                coins += Match3Data.Global.SilverStarCoins;
            }
            if (PreviousStars < 3 && Board.Hud.Stars.Value >= 3)
            {
                coins += Match3Data.Global.GoldStarCoins;
            }

            return coins;
        }
    }
}

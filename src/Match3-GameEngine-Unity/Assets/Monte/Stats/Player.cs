/*
 * Drives one simulated player through a level, holding the current MCState and the strategy that
 * picks moves. The state is built from the player model's board and gem list at Normal difficulty.
 * The parameterless PlayMove finds valid moves, marks merges when they are enabled globally,
 * shuffles when no move exists, asks the strategy for an index and plays that move. The other
 * overload plays a move given by its two cells, and Reset replaces the state with a fresh one from
 * the same model.
 */
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame.Monte
{
    public class Player : DisposableObject
    {
        public MCPlayerModel PlayerModel { get; private set; }
        public Strat Strat { get; private set; }
        public MCState CurrState { get; private set; }
        public float MaxDepth { get { return Strat.MaxDepth; } }
        public int SkillPercentile { get { return Strat.SkillPercentile; } }
        public int SkillNoise { get { return Strat.SkillNoise; } }
        /// <summary>
        /// Number of shuffles tried before PlayMove gives up.
        /// </summary>
        public int MaxShuffles = 3;
        public bool IsEndOfGame { get { return CurrState.IsEndOfGame; } }

        private ValidMoveList _currMoveList;

        public Player(MCPlayerModel playerModel)
        {
            PlayerModel = playerModel;
            CurrState = new MCState(playerModel.ModelBoard, Difficulty.Normal, playerModel.GemList);
            this.Strat = playerModel.Strat;
        }

        /// <summary>
        /// Returns false only when every shuffle still leaves no valid move; otherwise it plays the
        /// strategy's pick and returns true.
        /// </summary>
        public bool PlayMove()
        {
            CurrState.logBoard("Board before move", FileInfo.Inst.GameLogHandle, true);
            CurrState.logHud("Hud before move", FileInfo.Inst.GameLogHandle);

            _currMoveList = CurrState.FindValidMoves();

            if (Match3Data.Global.EnableMerging)
            {
                _currMoveList.MCSetMerges();
            }

            // check if we need to shuffle
            if (_currMoveList.Moves == null)
            {
                // A null Moves means no valid move. With the default of 3, the board is shuffled
                // up to three times, and false is returned as soon as the third shuffle still
                // yields none.
                for (int i = 0; i < MaxShuffles; ++i)
                {
                    CurrState.Shuffle();
                    CurrState.logBoard("Shuffled!", FileInfo.Inst.GameLogHandle, true);
                    _currMoveList = CurrState.FindValidMoves();
                    if (_currMoveList.Moves != null)
                    {
                        break;
                    }
                    else if (i == MaxShuffles - 1)
                    {
                        return false;
                    }
                }
            }

            // The strategy gets the live state and returns an index into the current move list.
            int moveIndex = Strat.FindMove(_currMoveList, CurrState);

            Logger.Inst.DebugWrite("-----------------------------------------------End of move " + CurrState.Board.Hud.Moves.Value 
                + "-----------------------------------------------\n\n", FileInfo.Inst.StratLogHandle);

            CurrState.logMove(_currMoveList.Moves[moveIndex], "Move", FileInfo.Inst.GameLogHandle);

            CurrState.PlayMove(_currMoveList.Moves[moveIndex]);
            

            return true;
        }

        /// <summary>
        /// Plays the move whose first and second cells equal the given coordinates exactly, so the
        /// order of the pair matters. Returns false when there are no moves or none matches, and
        /// nothing is played then.
        /// </summary>
        public bool PlayMove(CellCoord first, CellCoord second)
        {
            CurrState.logBoard("Initial Board", FileInfo.Inst.GameLogHandle, true);
            ValidMoveList moveList = CurrState.FindValidMoves();

            if (Match3Data.Global.EnableMerging)
            {
                moveList.MCSetMerges();
            }

            int moveIndex = -1;
            for (int i = 0; moveList.Moves != null && i < moveList.Moves.Count; ++i)
            {
                if (first.Row == moveList.Moves[i].First.Row && first.Col == moveList.Moves[i].First.Col
                            && second.Row == moveList.Moves[i].Second.Row && second.Col == moveList.Moves[i].Second.Col)
                {
                    moveIndex = i;
                    break;
                }
            }

            if (moveIndex < 0)
            {
                return false;
            }

            CurrState.logMove(moveList.Moves[moveIndex], "Move", FileInfo.Inst.GameLogHandle);
            CurrState.PlayMove(moveList.Moves[moveIndex]);

            CurrState.logBoard("End Board", FileInfo.Inst.GameLogHandle, true);

            return true;
        }

        protected override void CustomDispose()
        {
            Strat.Dispose();
            CurrState.Dispose();
            if (_currMoveList != null)
            {
                _currMoveList.Dispose();
            }
        }

        public void FallDebug()
        {
        }

        public void CheckDynamicMatchesDebug()
        {
            CurrState.CheckDynamicMatchesDebug();
        }

        public bool Won { get { return CurrState.Won; } }
        public bool Lost { get { return CurrState.Lost; } }
        public bool MidGame { get { return CurrState.MidGame; } }

        /// <summary>
        /// The old state is disposed before a new one is built from the same model; the strategy is
        /// read again from the model and its pool cleared.
        /// </summary>
        public void Reset()
        {
            CurrState.Dispose();
            CurrState = new MCState(PlayerModel.ModelBoard, Difficulty.Normal, PlayerModel.GemList);
            this.Strat = PlayerModel.Strat;
            Strat.clearPool();
        }

        public void doFinale()
        {
            CurrState.doFinale();
        }
    }
}

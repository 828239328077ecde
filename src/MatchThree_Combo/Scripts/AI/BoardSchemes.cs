using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Quavinix.MatchThreeGame.Monte
{
    // the state of the board itself: the gems the move matched, the bombs on the board and the moves left to make
    // BoardParams: MatchValue (per gem matched), BombValue (per bomb on the board), MoveValue (per valid move afterwards)
    public class StandardBoardScheme : EvaluationScheme
    {
        private double _matchValue;
        private double _bombValue;
        private double _moveValue;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _matchValue = ReadWeight(node, "MatchValue");
            _bombValue = ReadWeight(node, "BombValue");
            _moveValue = ReadWeight(node, "MoveValue");
        }

        /// <summary>
        /// The score is a weighted sum. For example, MatchValue 1, BombValue 2 and MoveValue 0.5
        /// with 3 gems matched, 1 bomb and 4 moves gives 3 + 2 + 2 = 7.
        /// </summary>
        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            // A null Result or Combo counts as 0 gems.
            int matched = (move.Result == null ? 0 : move.Result.TargetCount) + (move.Combo == null ? 0 : move.Combo.TargetCount);

            int bombs = 0;
            MCBoardState board = after.Board;
            for (int r = 0; r < board.Rows; r++)
            {
                for (int c = 0; c < board.Columns; c++)
                {
                    GemElement gem = board.Cells[r, c].Gem;
                    if (gem != null && gem.IsBomb)
                    {
                        bombs++;
                    }
                }
            }

            // At end of game the move search is skipped and the move count is 0.
            ValidMoveList moveList = after.IsEndOfGame ? null : after.FindValidMoves();
            int moves = moveList == null || moveList.Moves == null ? 0 : moveList.Moves.Count;

            return _matchValue * matched + _bombValue * bombs + _moveValue * moves;
        }
    }

    // hit points taken off one kind of blocker, each cell weighted from the scheme's cell file
    public abstract class BlockerScheme : EvaluationScheme
    {
        /// <summary>
        /// Indexed [row][col]. It must cover every cell of the board being scored.
        /// </summary>
        private int[][] _cellWeights;
        private double _value;

        protected abstract string ValueName { get; }

        protected abstract BlockerElement GetBlocker(GemElement gem);

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _value = ReadWeight(node, ValueName);
            _cellWeights = LoadCellWeights(filePath, model);
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            double retVal = 0;
            for (int r = 0; r < after.Board.Rows; r++)
            {
                for (int c = 0; c < after.Board.Columns; c++)
                {
                    // Cell weight times hit points removed. For example, weight 2 with 3 hit
                    // points dropping to 1 adds 4. The term is negative if hit points rise.
                    retVal += _cellWeights[r][c] * (HitPoints(before.Board, r, c) - HitPoints(after.Board, r, c));
                }
            }
            return _value * retVal;
        }

        private int HitPoints(BoardState board, int row, int col)
        {
            GemElement gem = board.Cells[row, col].Gem;
            BlockerElement blocker = gem == null ? null : GetBlocker(gem);
            // A cell with no gem or no blocker of this kind counts 0 hit points.
            return blocker == null ? 0 : blocker.HitPoints;
        }
    }

    // BoardParams: BoxValue; cells from FileInfo.BoxFile
    public class BoxScheme : BlockerScheme
    {
        protected override string ValueName { get { return "BoxValue"; } }
        protected override BlockerElement GetBlocker(GemElement gem) { return gem.Box; }
    }

    // vines hold a gem in place: the chain blocker. BoardParams: VineValue; cells from FileInfo.VineFile
    public class VineScheme : BlockerScheme
    {
        protected override string ValueName { get { return "VineValue"; } }
        protected override BlockerElement GetBlocker(GemElement gem) { return gem.Chain; }
    }

    // amber encases a gem: the ice blocker. BoardParams: AmberValue; cells from FileInfo.AmberFile
    public class AmberScheme : BlockerScheme
    {
        protected override string ValueName { get { return "AmberValue"; } }
        protected override BlockerElement GetBlocker(GemElement gem) { return gem.Ice; }
    }

    // widgets: gems collected into each widget and the widget's triggers.
    // BoardParams.WidgetParams: {CollectValue, TriggerValue} for every widget, or a list of them, one per widget in board order
    public class WidgetScheme : EvaluationScheme
    {
        private List<double> _collectValues = new List<double>();
        private List<double> _triggerValues = new List<double>();

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            JToken widgetParams = node["WidgetParams"];
            for (int i = 0; i < model.Widgets.Count; i++)
            {
                // An array gives one entry per widget in board order and needs at least
                // model.Widgets.Count entries. A single object is shared by all widgets.
                JToken param = widgetParams is JArray ? widgetParams[i] : widgetParams;
                _collectValues.Add(ReadWeight(param, "CollectValue"));
                _triggerValues.Add(ReadWeight(param, "TriggerValue"));
            }
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            double retVal = 0;
            for (int i = 0; i < after.Board.Widgets.Length; i++)
            {
                // The lists were sized from model.Widgets.Count, so the board's widget count must
                // match it.
                int collected = after.Board.Widgets[i].CurrentAmount - before.Board.Widgets[i].CurrentAmount;
                retVal += _collectValues[i] * collected + _triggerValues[i] * after.TriggeredWidgets[i];
            }
            return retVal;
        }
    }

    // incrementors: extra move gems; scores the extra moves of those the move cleared off the board.
    // BoardParams: IncrementorValue (per extra move)
    public class IncrementorScheme : EvaluationScheme
    {
        private double _value;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _value = ReadWeight(node, "IncrementorValue");
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            // This is positive when the move cleared extra move gems off the board.
            return _value * (ExtraMovesOnBoard(before.Board) - ExtraMovesOnBoard(after.Board));
        }

        private static int ExtraMovesOnBoard(BoardState board)
        {
            int moves = 0;
            for (int r = 0; r < board.Rows; r++)
            {
                for (int c = 0; c < board.Columns; c++)
                {
                    GemElement gem = board.Cells[r, c].Gem;
                    if (gem != null && Match3.IsExtraMoveEffect(gem.Effect))
                    {
                        // Counts the effect's offset from ExtraMove1 plus one, so ExtraMove1 is 1
                        // move and each following effect value adds one more.
                        moves += gem.Effect - Match3.GemEffect.ExtraMove1 + 1;
                    }
                }
            }
            return moves;
        }
    }
}

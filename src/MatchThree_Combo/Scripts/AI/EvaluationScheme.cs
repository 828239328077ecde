using System.IO;
using Newtonsoft.Json.Linq;

namespace Quavinix.MatchThreeGame.Monte
{
    // one part of the strategy's heuristic: scores a move from the state before it and the state after it
    public abstract class EvaluationScheme
    {
        // reads the scheme's params from its node of the strategy details file
        public abstract void Load(JObject node, string filePath, BoardModel model);

        public abstract double Evaluate(MCState before, MCState after, ValidMove move);

        // a weight the details file does not give counts 1
        protected static double ReadWeight(JToken node, string name)
        {
            JToken value = node == null ? null : node[name];
            return value == null ? 1.0 : value.ToObject<double>();
        }

        // how much the goal at goalIndex came down between the two states
        protected static int GoalProgress(MCState before, MCState after, int goalIndex)
        {
            return before.Board.Hud.GoalAmounts[goalIndex].Value - after.Board.Hud.GoalAmounts[goalIndex].Value;
        }

        // goals that the move finished
        protected static int GoalsCompleted(MCState before, MCState after, int goalIndex)
        {
            return (before.Board.Hud.GoalAmounts[goalIndex].Value > 0 && after.Board.Hud.GoalAmounts[goalIndex].Value == 0) ? 1 : 0;
        }

        // per-cell weights: rows of whitespace separated ints (one row per board row); every cell 1 without the file
        protected static int[][] LoadCellWeights(string fileName, BoardModel model)
        {
            int[][] matrix = new int[model.Rows][];
            string[] lines = File.Exists(fileName) ? File.ReadAllText(fileName).Split('\n') : null;
            char[] delim = new char[] { ' ', '\t', '\r' };

            for (int i = 0; i < model.Rows; i++)
            {
                matrix[i] = new int[model.Columns];
                string[] tokens = lines == null ? null : lines[i].Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < model.Columns; j++)
                {
                    matrix[i][j] = tokens == null ? 1 : int.Parse(tokens[j]);
                }
            }
            return matrix;
        }
    }
}

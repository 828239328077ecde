using Newtonsoft.Json.Linq;

namespace Quavinix.MatchThreeGame.Monte
{
    // gem goals (collect and destroy): gems counted toward the goals and goals finished.
    // GoalParams.CollectionParams: CollectValue (per gem), CompleteValue (per goal finished)
    public class CollectionScheme : EvaluationScheme
    {
        private double _collectValue;
        private double _completeValue;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            JToken collectionParams = node["CollectionParams"];
            _collectValue = ReadWeight(collectionParams, "CollectValue");
            _completeValue = ReadWeight(collectionParams, "CompleteValue");
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            double retVal = 0;
            HudState hud = after.Board.Hud;
            for (int i = 0; i < hud.GoalCount; i++)
            {
                Match3.GoalType type = hud.Model.Goals[i].Type;
                if (type == Match3.GoalType.CollectGems || type == Match3.GoalType.DestroyGems)
                {
                    retVal += _collectValue * GoalProgress(before, after, i) + _completeValue * GoalsCompleted(before, after, i);
                }
            }
            return retVal;
        }
    }

    // droppers: those brought down to a consumer (drop goals) and how far the others fell.
    // GoalParams: DropperValue (per dropper collected), DropperFallValue (per row fallen)
    public class DropperScheme : EvaluationScheme
    {
        private double _dropperValue;
        private double _fallValue;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _dropperValue = ReadWeight(node, "DropperValue");
            _fallValue = ReadWeight(node, "DropperFallValue");
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            int collected = 0;
            HudState hud = after.Board.Hud;
            for (int i = 0; i < hud.GoalCount; i++)
            {
                if (hud.Model.Goals[i].Type == Match3.GoalType.DropGems)
                {
                    collected += GoalProgress(before, after, i);
                }
            }

            // rows grow downward
            int fallen = 0;
            foreach (var ruid_gem in after.Board.DroppersByRuid)
            {
                GemElement old;
                if (before.Board.DroppersByRuid.TryGetValue(ruid_gem.Key, out old))
                {
                    fallen += ruid_gem.Value.Row - old.Row;
                }
            }

            return _dropperValue * collected + _fallValue * fallen;
        }
    }

    // relics: relics uncovered and the dig taken off the cells over them.
    // GoalParams: RelicValue (per relic uncovered), DigValue (per dig hit point over a relic)
    public class RelicScheme : EvaluationScheme
    {
        private double _relicValue;
        private double _digValue;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _relicValue = ReadWeight(node, "RelicValue");
            _digValue = ReadWeight(node, "DigValue");
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            int uncovered = 0;
            int dug = 0;
            for (int i = 0; i < after.Board.Relics.Length; i++)
            {
                RelicElement oldRelic = before.Board.Relics[i];
                RelicElement newRelic = after.Board.Relics[i];
                if (newRelic.Uncovered && !oldRelic.Uncovered)
                {
                    uncovered++;
                }
                for (int j = 0; j < newRelic.Digs.Length; j++)
                {
                    dug += oldRelic.Digs[j].CurrentHP - newRelic.Digs[j].CurrentHP;
                }
            }
            return _relicValue * uncovered + _digValue * dug;
        }
    }

    // carpet: cells newly covered toward the carpet goal. GoalParams: CarpetValue (per cell covered)
    public class CarpetScheme : EvaluationScheme
    {
        private double _carpetValue;

        public override void Load(JObject node, string filePath, BoardModel model)
        {
            _carpetValue = ReadWeight(node, "CarpetValue");
        }

        public override double Evaluate(MCState before, MCState after, ValidMove move)
        {
            HudState hud = after.Board.Hud;
            if (!hud.HasGoal(Match3.GoalType.Carpet))
            {
                return 0;
            }
            return _carpetValue * GoalProgress(before, after, hud.TypeToGoalIndex[Match3.GoalType.Carpet]);
        }
    }
}

/*
 * Wraps a rule model, parsing its colour strings into colour flags and resolving spawner rules'
 * gem names into GemData from Match3Data.Gems. It therefore depends on Gems already being
 * populated.
 */
namespace Quavinix.MatchThreeGame
{
    public class RuleData
    {
        public RuleData(RuleModel model)
        {
            Model = model;
            Color = (Match3.Color) Match3.ColorConverter.FromStringList(model.Color);
            if( Model.IsSpawner )
            {
                // Throws KeyNotFoundException if the spawn name is not a known gem. For
                // non-spawner rules, Spawn and AltSpawn stay null.
                Spawn = Match3Data.Gems[Model.SpawnName];
                // Only the linear-bomb spawn effect uses a second gem; every other spawner effect
                // clears AltSpawn.
                if (model.Effect == Match3.RuleEffect.SpawnLinearBomb)
                {
                    AltSpawn = Match3Data.Gems[Model.SpawnName2];
                }
                else
                {
                    AltSpawn = null;
                }
            }
        }

        public RuleModel Model         { get; private set; }
        public string Name             { get { return Model.Name; } }
        public Match3.Color Color      { get; private set; }
        public Match3.RulePattern Pattern { get { return Model.Pattern; } }
        public Match3.RuleEffect Effect { get { return Model.Effect; } }
        public int PointMultiplier     { get { return Model.PointMultiplier; } }
        public GemData Spawn           { get; private set; }
        public GemData AltSpawn        { get; private set; }
    }

}

/*
 * Wraps one gem model and works out its classification flags once, in the constructor, from the
 * model's colour, effect and property strings. Name, Effect, Color and Points read through to the
 * model on every access. The flags are snapshots taken at construction, so later changes to the
 * model's colour, effect or properties do not update them. HasColor and HasProperty are bitwise
 * tests, so a gem can carry several colour or property bits at once.
 */
using UnityEngine;


namespace Quavinix.MatchThreeGame
{
    public class GemData
    {

        public GemData(GemModel model)
        {
            Model = model;
            // Properties must be parsed before the flag block below, because
            // IsCompatibleWithRainbow and IsDud read it through HasProperty.
            Properties = (Match3.GemProperties)Match3.GemPropertiesConverter.FromStringList(model.Properties);

            // True when the gem's colour shares at least one bit with the basic colour mask.
            IsBasicColor       =                 0 != ((int)Model.Color & Match3.BasicColors);
            IsDropper          =    Model.Color == Match3.Color.Dropper;
            IsBomb             =                       Match3.IsAnyBombEffect(Model.Effect);
            IsRainbowBomb      =    Model.Effect == Match3.GemEffect.RainbowBomb;
            // A rainbow bomb is kept out of this flag even when the normal-bomb test would also
            // accept its effect.
            IsBasicBomb        = !IsRainbowBomb && Match3.IsNormalBombEffect(Model.Effect);
            IsMergedBomb       =                       Match3.IsMergeBombEffect(Model.Effect);
            IsCompatibleWithRainbow =                  HasProperty(Match3.GemProperties.RainbowPairable);
            IsDud                   =                  HasProperty(Match3.GemProperties.Dud);
        }

        public GemModel Model                { get; private set; }

        public string Name                  { get { return Model.Name; } }
        public Match3.GemEffect Effect      { get { return Model.Effect; } }
        public Match3.Color Color           { get { return Model.Color; } }
        public int Points                   { get { return Model.Points; } }
        public Match3.GemProperties Properties { get; private set; }

        public bool IsBasicColor        { get; private set; }
        public bool IsDropper           { get; private set; }
        public bool IsBomb              { get; private set; }
        public bool IsBasicBomb         { get; private set; }
        public bool IsRainbowBomb       { get; private set; }
        public bool IsMergedBomb        { get; private set; }
        public bool IsCompatibleWithRainbow{ get; private set; }
        public bool IsDud               { get; private set; }



        public bool HasColor(Match3.Color target)
        {
            // Succeeds when any bit overlaps, so a target made of two colour bits matches a gem
            // holding either one of them.
            return 0 != (Color & target);
        }

        public bool HasProperty(Match3.GemProperties target)
        {
            // Same any-bit overlap test as HasColor, applied to the parsed property flags.
            return 0 != (Properties & target);
        }





    }
}

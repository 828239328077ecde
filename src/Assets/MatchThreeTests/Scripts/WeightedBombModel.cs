/*
 * Relative weights for the four bomb kinds, one float per BombType, plus conversions between
 * BombType and the matching Match3.Color flags. Match3GlobalModel keeps one for its finale bombs,
 * and WidgetInstanceModel keeps one in WeightedBombs. Create is equivalent to the parameterless
 * constructor.
 */
namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class WeightedBombModel
    {
        /// <summary>
        /// Declaration order fixes the index into Weights: HorzBomb 0, VertBomb 1, RadialBomb 2,
        /// RainbowBomb 3.
        /// </summary>
        public enum BombType
        {
            HorzBomb, VertBomb, RadialBomb, RainbowBomb
        }

        /// <summary>
        /// Defaults sum to 100: 40, 40, 20 and 0 in BombType order.
        /// </summary>
        public float[] Weights = new float[] { 40.0f, 40.0f, 20.0f, 0.0f };

        public WeightedBombModel()
        { }

        public static WeightedBombModel Create()
        {
            var weight = new WeightedBombModel();
            return weight;
        }

        /// <summary>
        /// Indexes Weights by the enum's numeric value, so an array shorter than four entries
        /// throws IndexOutOfRangeException for the later types.
        /// </summary>
        public float GetWeight(BombType type)
        {
            return Weights[(int)type];
        }

        /// <summary>
        /// Only an exact single bomb flag maps to its own type. Any other color, such as Red or a
        /// combined HorzBomb|VertBomb, falls back to HorzBomb. As a result,
        /// ToColorType(ToBombType(c)) returns c only for the four bomb colors.
        /// </summary>
        public static BombType ToBombType(Match3.Color color)
        {
            switch (color)
            {
                case Match3.Color.HorzBomb: return WeightedBombModel.BombType.HorzBomb;
                case Match3.Color.VertBomb: return WeightedBombModel.BombType.VertBomb;
                case Match3.Color.RadialBomb: return WeightedBombModel.BombType.RadialBomb;
                case Match3.Color.RainbowBomb: return WeightedBombModel.BombType.RainbowBomb;
                default: return WeightedBombModel.BombType.HorzBomb;
            }
        }

        public static Match3.Color ToColorType(BombType bombType)
        {
            switch (bombType)
            {
                case BombType.HorzBomb: return Match3.Color.HorzBomb;
                case BombType.VertBomb: return Match3.Color.VertBomb;
                case BombType.RadialBomb: return Match3.Color.RadialBomb;
                case BombType.RainbowBomb: return Match3.Color.RainbowBomb;
                default: return Match3.Color.HorzBomb;
            }
        }
    }
}

/*
 * Names a gem and gives it one weight per difficulty, all 1 by default.
 */
namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class WeightedGemModel
    {
        public string Name = Match3.NOT_NAMED;
        public float[] Weights = new float[] { 1.0f, 1.0f, 1.0f };

        public WeightedGemModel()
        { }

        public static WeightedGemModel Create(string name)
        {
            return new WeightedGemModel { Name = name };
        }

        /// <summary>
        /// Casts the difficulty to an index (Easy 0, Normal 1, Hard 2), so with no argument the
        /// middle weight is read.
        /// </summary>
        public float GetWeight(Match3.Difficulty difficulty = Match3.Difficulty.Normal)
        {
            return Weights[(int)difficulty];
        }
    }
}

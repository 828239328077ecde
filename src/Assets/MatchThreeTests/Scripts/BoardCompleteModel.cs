/*
 * Result of a finished board, pairing the stars earned with the score, both set through the
 * constructor.
 */
namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class BoardCompleteModel
    {
        public int Stars;
        public int Score;

        public BoardCompleteModel(int stars, int score)
        {
            Stars = stars;
            Score = score;
        }
    }
}

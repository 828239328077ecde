/*
 * Per-board placement adjustment: an X/Y offset plus an optional scale that defaults to 1.
 */
namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class BoardVisualsModel
    {
        public float OffsetX;
        public float OffsetY;
        public bool UseScale;
        public float Scale = 1.0f;
    }
}

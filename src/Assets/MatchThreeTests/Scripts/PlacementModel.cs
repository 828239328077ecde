/*
 * Row, column and rotation of one placed item, as held in BoardModel.RelicSet, with helpers to
 * create one and to copy one.
 */
namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class PlacementModel
    {
        public int Row;
        public int Col;
        public Match3.Rotation Rot;
        
        public static PlacementModel Create(int row, int col, Match3.Rotation rotation = Match3.Rotation.None)
        {
            return new PlacementModel { Row = row, Col = col, Rot = rotation };
        }

        /// <summary>
        /// All three fields are value types, so the clone shares nothing with source. A null source
        /// throws NullReferenceException.
        /// </summary>
        public static PlacementModel Clone(PlacementModel source)
        {
            return new PlacementModel
            {
                Row = source.Row,
                Col = source.Col,
                Rot = source.Rot
            };
        }   
    }
}

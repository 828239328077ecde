/*
 * Wraps a relic model and converts its size enum into a width and height in cells, set once in the
 * constructor. Size reads through to the model, so the model must be assigned before the switch
 * runs.
 */
namespace Quavinix.MatchThreeGame
{
    public class RelicData
    {
        public RelicData(RelicModel model)
        {
            Model = model;

            // Any size not listed here leaves Width and Height at 0.
            switch (Size)
            {
                case RelicModel.RelicSize._1x1:
                    Width = 1;
                    Height = 1;
                    break;
                case RelicModel.RelicSize._1x2:
                    Width = 1;
                    Height = 2;
                    break;
                case RelicModel.RelicSize._2x3:
                    Width = 2;
                    Height = 3;
                    break;
                case RelicModel.RelicSize._2x4:
                    Width = 2;
                    Height = 4;
                    break;
                case RelicModel.RelicSize._3x4:
                    Width = 3;
                    Height = 4;
                    break;
                case RelicModel.RelicSize._3x6:
                    Width = 3;
                    Height = 6;
                    break;
                case RelicModel.RelicSize._4x8:
                    Width = 4;
                    Height = 8;
                    break;
            }
        }

        public RelicModel Model        { get; private set; }

        public string Name             { get { return Model.Name; } }
        public RelicModel.RelicSize Size { get { return Model.Size; } }

        public int Width               { get; private set; }
        public int Height              { get; private set; }
    }
}

/*
 * Represents a relic buried under a rectangle of dig cells that is rotated about its placement
 * cell. The constructor collects the covering dig elements from the board and subscribes to each
 * one's dig event. Each dig re-checks whether every covering cell is down to zero hit points, and
 * the first time they all are, Uncovered is set and UncoveredEvent fires once. CustomDispose
 * removes those subscriptions.
 */
using static Quavinix.MatchThreeGame.Match3;

namespace Quavinix.MatchThreeGame
{
    public class RelicElement : OnboardElement
    {
        #region Properties and Fields

        public RelicData Data { get; private set; }
        public string Name { get { return Data.Name; } }
        public Rotation Rotation { get; private set; }
        public DigElement[] Digs { get; private set; } 
        public bool Uncovered { get; private set; } // Set to true once all DigElements are uncovered

        #endregion

        #region Constructor

        public RelicElement(BoardState state, RelicData data, PlacementModel placement) : base(state, placement.Row, placement.Col)
        {
            Data = data;
            Rotation = placement.Rot;
            Uncovered = false;
            // One slot per cell of the unrotated width-by-height footprint, filled by setDigs.
            Digs = new DigElement[Data.Width * Data.Height];

            setDigs();
        }

        #endregion

        #region Events

        public event System.Action<RelicElement> UncoveredEvent;

        #endregion

        #region Setup Methods

        /// <summary>
        /// Maps each width and height offset to board coordinates, using the placement rotation
        /// around the anchor cell. A 2-by-1 relic at row 5, column 5 covers (5,5) and (4,5) rotated
        /// 90, and (5,5) and (5,4) rotated 180.
        /// </summary>
        private void setDigs()
        {
            int i = 0;
            int row = 0;
            int col = 0;
            for (int x = 0; x < Data.Width; x++)
            {
                for (int y = 0; y < Data.Height; y++)
                {
                    switch (Rotation)
                    {
                        case Rotation.None:
                            row = Row + y;
                            col = Col + x;
                            break;
                        case Rotation.Rot90:
                            row = Row - x;
                            col = Col + y;
                            break;
                        case Rotation.Rot180:
                            row = Row - y;
                            col = Col - x;
                            break;
                        case Rotation.Rot270:
                            row = Row + x;
                            col = Col - y;
                            break;
                    }

                    // Each mapped cell must hold a dig element, because its event is subscribed to
                    // at once.
                    Digs[i] = State.Digs[row, col];
                    Digs[i].DigEvent += EvaluateUncovered;

                    i++;
                }
            }
        }

        #endregion

        #region BoardElement Methods

        public void CopyData(RelicElement that)
        {
            base.CopyData(that);

            Uncovered = that.Uncovered;
        }

        protected override void CustomDispose()
        {
            Data = null;

            for (int i = 0; i < Digs.Length; i++)
            {
                Digs[i].DigEvent -= EvaluateUncovered;
                Digs[i] = null;
            }
            Digs = null;
        }

        #endregion

        #region OnboardElement Methods

        public override TypeOfElement ElementType { get { return TypeOfElement.Relic; } }
        public override bool IsFatigableViaAdjacentMatch { get { return false; } }

        #endregion

        #region Methods

        /// <summary>
        /// Returns early if the relic is already uncovered or the reporting dig still has hit
        /// points, so the full scan runs only when a dig reaches zero.
        /// </summary>
        public void EvaluateUncovered(DigElement dig)
        {
            if (Uncovered || dig.CurrentHP > 0) { return; }

            for (int i = 0; i < Digs.Length; i++)
            {
                if (Digs[i].CurrentHP > 0) { return; }
            }

            Uncovered = true;
            if (UncoveredEvent != null) { UncoveredEvent(this); }
        }

        /// <summary>
        /// Lets outside code check for subscribers, which it cannot do on the event itself.
        /// </summary>
        public bool UncoveredEventIsNull()
        {
            return (UncoveredEvent == null);
        }
        #endregion
    }
}

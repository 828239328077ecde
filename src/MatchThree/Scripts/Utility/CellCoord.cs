/*
 * Value type for a board cell given by row and column, with equality and hashing so it can key
 * collections. GetDirection and CoordInDirection share one convention: a smaller row is Up and a
 * smaller column is Left. Stepping from a cell in the direction GetDirection reports for an
 * adjacent cell therefore lands on that cell. A second CoordInDirection overload turns a Rotation
 * into a one-cell step.
 */
using Quavinix;

namespace Quavinix.MatchThreeGame
{
    public struct CellCoord
    {
        public int Row;
        public int Col;

        public static CellCoord Create(int row, int col)
        {
            return new CellCoord { Row = row, Col = col };
        }

        public static bool operator ==(CellCoord x, CellCoord y)
        {
            return x.Row == y.Row && x.Col == y.Col;
        }

        public static bool operator !=(CellCoord x, CellCoord y)
        {
            return x.Row != y.Row || x.Col != y.Col;
        }

        /// <summary>
        /// Only a boxed CellCoord can be equal; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() == typeof(CellCoord))
            {
                return (this == (CellCoord)obj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Since int.GetHashCode returns the int itself, Row 2, Col 3 hashes to 512 + 3 = 515;
            // (1,0) and (0,256) both give 256 and are told apart by Equals.
            return (Row.GetHashCode() << 8) + Col.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Coord2D [{0},{1}]", Row, Col);
        }

        public Match3.Direction GetDirection(CellCoord second)
        {
            // Rows are checked before columns, so a diagonal cell reports Up or Down; an identical
            // cell falls through to Up.
            if (second.Row < Row)
            {
                return Match3.Direction.Up;
            }
            else if (second.Row > Row)
            {
                return Match3.Direction.Down;
            }
            else if (second.Col < Col)
            {
                return Match3.Direction.Left;
            }
            else if (second.Col > Col)
            {
                return Match3.Direction.Right;
            }

            return Match3.Direction.Up;
        }

        public CellCoord CoordInDirection(Match3.Direction dir)
        {
            switch (dir)
            {
                case Match3.Direction.Up:
                {
                    return Create(Row - 1, Col);
                }
                case Match3.Direction.Down:
                {
                    return Create(Row + 1, Col);
                }
                case Match3.Direction.Left:
                {
                    return Create(Row, Col - 1);
                }
                case Match3.Direction.Right:
                {
                    return Create(Row, Col + 1);
                }
            }

            // A direction value with no case returns the cell itself.
            return Create(Row, Col);
        }

        public CellCoord CoordInDirection(Match3.Rotation rot)
        {
            switch (rot)
            {
                // Each further 90 degrees turns the step from Down to Right to Up to Left.
                case Match3.Rotation.None:
                {
                    return Create(Row + 1, Col);
                }
                case Match3.Rotation.Rot90:
                {
                    return Create(Row, Col + 1);
                }
                case Match3.Rotation.Rot180:
                {
                    return Create(Row - 1, Col);
                }
                case Match3.Rotation.Rot270:
                {
                    return Create(Row, Col - 1);
                }
            }

            return Create(Row, Col);
        }
    }

}//end namespace

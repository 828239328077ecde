/*
 * Adds a row and column to BoardElement. Coordinates are -1 when undefined, change through
 * SetCoord, and are copied field by field by clones and CopyData.
 */
namespace Quavinix.MatchThreeGame
{
  public abstract class OnboardElement : BoardElement
  {
    public const int UNDEFINED_COORD = -1;

    protected CellCoord _coord = new CellCoord();
    public int Row { get { return _coord.Row; } }
    public int Col { get { return _coord.Col; } }
    public CellCoord Coord { get { return _coord; } }

    public OnboardElement(BoardState state, int row = UNDEFINED_COORD, int col = UNDEFINED_COORD) : base(state)
    {
      _coord.Row = row;
      _coord.Col = col;
    }

    public OnboardElement(BoardState state, OnboardElement clone) : base(state, clone)
    {
      _coord.Row = clone.Row;
      _coord.Col = clone.Col;
    }

    public void CopyData(OnboardElement that)
    {
      base.CopyData(that);

      _coord.Row = that._coord.Row;
      _coord.Col = that._coord.Col;
    }

    public override bool IsOnboard                  { get { return true; } }
    public abstract bool IsFatigableViaAdjacentMatch { get; }
    /// <summary>
    /// GemElement calls this on every placement before looking up its cell in State.Cells.
    /// </summary>
    public virtual void SetCoord(int row, int col)
    {
      _coord.Row = row;
      _coord.Col = col;
    }

  }

}

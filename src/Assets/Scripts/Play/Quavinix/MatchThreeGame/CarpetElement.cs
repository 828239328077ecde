/*
 * Tracks whether a board position is carpeted, using a committed Covered flag and a separately
 * settable PendingCovered flag. The level's dig HP seeds both, and clones and CopyData copy both.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
  public class CarpetElement : OnboardElement
  {
    public bool IsCovered { get { return Covered || PendingCovered; } }
    public bool Covered { get; private set; }
    public bool PendingCovered { get; set; }

    public CarpetElement(BoardState state, int row, int col) : base(state, row, col)
    {
      CellContentModel cell = State.Model.Cells[row, col];
      // A cell whose level dig HP is above zero starts covered; zero or less starts uncovered.
      Covered = cell.DigHP > 0;
      PendingCovered = Covered;
    }

    public CarpetElement(BoardState state, CarpetElement clone) : base (state, clone)
    {
      Covered = clone.Covered;
      PendingCovered = clone.PendingCovered;
    }

    protected override void CustomDispose()
    {
    }

    public void CopyData(CarpetElement that)
    {
      base.CopyData(that);

      Covered = that.Covered;
      PendingCovered = that.PendingCovered;
    }

    public override TypeOfElement ElementType { get { return TypeOfElement.Dig; } }
    public override bool IsFatigableViaAdjacentMatch { get { return false; } }
    /// <summary>
    /// Acts only when not yet covered and sets both flags, so IsCovered turns true at once; nothing
    /// here clears them.
    /// </summary>
    public void Cover()
    {
      if(Covered == false)
      {
        Covered = true;
        PendingCovered = true;
      }
    }
  }
}

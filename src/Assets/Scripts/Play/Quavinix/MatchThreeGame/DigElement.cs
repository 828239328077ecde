/*
 * Tracks a dig layer's hit points at one position. Level data seeds them unless the model uses
 * carpets, and each Dig call removes one point and raises DigEvent.
 */
using System;

namespace Quavinix.MatchThreeGame
{
  public class DigElement : OnboardElement
  {
    public event Action<DigElement> DigEvent;
    public int InitialHP { get; private set; }
    public int CurrentHP { get; private set; }
    /// <summary>
    /// Dig lowers only CurrentHP; PendingHP changes only through this setter and CopyData.
    /// </summary>
    public int PendingHP { get; set; }
    public DigElement(BoardState state, int row, int col) : base(state, row, col)
    {
      CellContentModel cell = State.Model.Cells[row, col];
      // With UseCarpet the layer starts at 0 HP, so Dig never fires; CarpetElement reads the same
      // DigHP instead.
      int digHP = (State.Model.UseCarpet) ? 0 : cell.DigHP;
      InitialHP = digHP;
      CurrentHP = digHP;
      PendingHP = digHP;
    }

    public DigElement(BoardState state, DigElement clone) : base(state, clone)
    {
      InitialHP = clone.InitialHP;
      CurrentHP = clone.CurrentHP;
    }

    protected override void CustomDispose()
    {
      
    }

    public void CopyData(DigElement that)
    {
      base.CopyData(that);

      CurrentHP = that.CurrentHP;
      PendingHP = that.PendingHP;
    }

    public override TypeOfElement ElementType { get { return TypeOfElement.Dig; } }
    public override bool IsFatigableViaAdjacentMatch { get { return false; } }
    public void Dig()
    {
      if(CurrentHP > 0)
      {
        CurrentHP--;

        if(DigEvent != null)
        {
          DigEvent(this);
        }
      }
    }
  }
}

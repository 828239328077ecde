/*
 * Models one board cell as a node in the graph gems fall through. The constructor reads the cell
 * type from level data, and Initialize links the six neighbours above and below, so it must run
 * once every cell in State.Cells exists. Gem moves call the Notify methods to keep Gem and
 * OutgoingGem current. Four counted locks block filling while any is held, and the IsAccepting
 * checks decide whether an empty container takes a gem from straight above or from a diagonal.
 */
using System;

namespace Quavinix.MatchThreeGame
{
  public class CellElement : OnboardElement
  {
    public const int NO_CONNECTIONS = 0;

    /// <summary>
    /// Bits stored in UpstreamConnection; the diagonal checks test only Left and Right, so a value
    /// of 6 (Left|Right) lets both diagonals feed this cell.
    /// </summary>
    [Flags]
    public enum UpstreamConnectionFlag
    {
      Up = 1 << 0,
      Left = 1 << 1,
      Right = 1 << 2,
      UpDirect = 1 << 3
    }

    public CellContentModel Content { get; private set; }
    public CellData         Data    { get; private set; }
    public string Name { get { return Data.Name; } }
    public Match3.CellType CellType { get { return Data.CellType; } }
    public int Tag { get { return Content.Tag; } }                 
    public bool IsContainer { get { return Data.CellType == Match3.CellType.Container; } }
    public bool IsSolid { get { return Data.CellType == Match3.CellType.Solid; } }
    public bool CanSupplyGems { get; private set; }
    public bool CanAcceptGems { get; private set; }
    public CellElement Downstream { get; private set; }
    public CellElement DownstreamLeft { get; private set; }
    public CellElement DownstreamRight { get; private set; }
    public int UpstreamConnection { get; set; }
    public CellElement Upstream { get; private set; }
    public CellElement UpstreamLeft { get; private set; }
    public CellElement UpstreamRight { get; private set; }
    public GemElement Gem { get; private set; }
    public GemElement OutgoingGem { get; private set; }
    /// <summary>
    /// Each lock is a counter, so lock calls stack: two LockForMatching calls need two
    /// UnlockForMatching calls before the cell is free.
    /// </summary>
    public bool IsLocked { get { return MatchLock + SpawnLock + SwapLock + FatigueLock > 0; } }
    public int MatchLock { get; private set; }
    public int SpawnLock { get; private set; }
    public int SwapLock { get; private set; }
    public int FatigueLock { get; private set; }
    public bool LastDiagonalExitedLeft { get; set; }

    /// <summary>
    /// Set by NotifyEntering when the entering gem came from a column to the left, and read by
    /// InterleaveRight.
    /// </summary>
    private bool _filledFromLeft;

    public CellElement(BoardState state, int row, int col) : base(state, row, col)
    {
      Content = Model.Cells[row,col];
      Data = Match3Data.Cells[Content.Name];
      // Container, Emitter and Export cells supply gems, and Container, Consumer and Import cells
      // accept them, so only Container does both.
      CanSupplyGems = (CellType == Match3.CellType.Container) ||
                      (CellType == Match3.CellType.Emitter) ||
                      (CellType == Match3.CellType.Export);
      CanAcceptGems = (CellType == Match3.CellType.Container) ||
                      (CellType == Match3.CellType.Consumer) ||
                      (CellType == Match3.CellType.Import);
      LastDiagonalExitedLeft = false;
      MatchLock = 0;
      SpawnLock = 0;
      SwapLock = 0;
      FatigueLock = 0;
    }

    public CellElement(BoardState state, CellElement clone) : base(state, clone)
    {
      Data = clone.Data;
      Content = clone.Content;
      CanSupplyGems = clone.CanSupplyGems;
      CanAcceptGems = clone.CanAcceptGems;
    }

    /// <summary>
    /// Downstream is Row+1, so gems fall toward higher row numbers; neighbours off the board stay
    /// null.
    /// </summary>
    public void Initialize()
    {
      Downstream = (State.IsOnBoard(Row + 1, Col)) ? State.Cells[Row + 1, Col] : null;
      DownstreamLeft = (State.IsOnBoard(Row + 1, Col - 1)) ? State.Cells[Row + 1, Col - 1] : null;
      DownstreamRight = (State.IsOnBoard(Row + 1, Col + 1)) ? State.Cells[Row + 1, Col + 1] : null;
      Upstream = (State.IsOnBoard(Row - 1, Col)) ? State.Cells[Row - 1, Col] : null;
      UpstreamLeft = (State.IsOnBoard(Row - 1, Col - 1)) ? State.Cells[Row - 1, Col - 1] : null;
      UpstreamRight = (State.IsOnBoard(Row - 1, Col + 1)) ? State.Cells[Row - 1, Col + 1] : null;
    }

    protected override void CustomDispose()
    {
      Data = null;
      Content = null;
    }

    public void CopyData(CellElement that)
    {
      base.CopyData(that);

      UpstreamConnection = that.UpstreamConnection;

      // Reuses the existing gem object where there is one and allocates a copy only when this cell
      // has none, then overwrites its data.
      if (that.Gem != null)
      {
        if (Gem == null)
        {
          Gem = new GemElement(State, that.Gem);
        }

        Gem.CopyData(that.Gem);
      }
      else
      {
        Gem = null;
      }

      if (that.OutgoingGem != null)
      {
        if (OutgoingGem == null)
        {
          OutgoingGem = new GemElement(State, that.OutgoingGem);
        }

        OutgoingGem.CopyData(that.OutgoingGem);
      }
      else
      {
        OutgoingGem = null;
      }

      MatchLock = that.MatchLock;
      SpawnLock = that.SpawnLock;
      SwapLock = that.SwapLock;
      FatigueLock = that.FatigueLock;
      LastDiagonalExitedLeft = that.LastDiagonalExitedLeft;
      _filledFromLeft = that._filledFromLeft;
    }

    public override TypeOfElement ElementType { get { return TypeOfElement.Cell; } }
    public override bool IsFatigableViaAdjacentMatch { get { return false; } }
    public void LockForMatching()
    {
      MatchLock++;
    }

    public void LockForSpawning()
    {
      SpawnLock++;
    }

    public void LockForSwapping()
    {
      SwapLock++;
    }

    public void LockForFatigue()
    {
      FatigueLock++;
    }

    public void UnlockForMatching()
    {
      MatchLock--;
    }

    public void UnlockForSpawning()
    {
      SpawnLock--;
    }

    public void UnlockForSwapping()
    {
      SwapLock--;
    }

    public void UnlockForFatigue()
    {
      FatigueLock--;
    }

    public void NotifyEmptySwapOut()
    {
      Gem = null;
    }

    public void NotifySwapIn(GemElement gem)
    {
      Gem = gem;
    }

    /// <summary>
    /// Drops both gem references and the match and spawn locks, but keeps the swap and fatigue
    /// locks.
    /// </summary>
    public void ClearForShuffle()
    {
      Gem = null;
      OutgoingGem = null;
      MatchLock = 0;
      SpawnLock = 0;
    }

    public void NotifyEmit(GemElement gem)
    {
      Gem = gem;
    }

    /// <summary>
    /// A gem from column 2 entering this cell at column 3 sets the flag; a gem from the same column
    /// or with no PrevCell clears it.
    /// </summary>
    public void NotifyEntering(GemElement gem)
    {
      _filledFromLeft = (gem.PrevCell != null) && (gem.PrevCell.Col < Col);
      Gem = gem;
    }

    public void NotifySpawn(GemElement gem)
    {
       Gem = gem;
    }

    /// <summary>
    /// The cell counts as empty from here, but it still reports a departing gem in OutgoingGem
    /// until NotifyExited, which GemElement calls once the move passes halfway.
    /// </summary>
    public void NotifyExiting(GemElement gem)
    {
      OutgoingGem = gem;
      Gem = null;
    }

    public void NotifyExited(GemElement gem)
    {
      OutgoingGem = null;
    }

    public void NotifyDestroyed(GemElement gem)
    {
      Gem = null;
    }

    /// <summary>
    /// Releases one swap lock, so it expects a LockForSwapping to have been taken earlier.
    /// </summary>
    public void NotifyWidgetSpawn(GemElement spawnReplacement)
    {
      Gem = spawnReplacement;
      UnlockForSwapping(); // allow swapping again
    }
      
    public bool HasGem()
    {
      return ((IsContainer || (CellType == Match3.CellType.Consumer)) && (Gem != null));
    }

    public bool HasMovableGem()
    {
      return (IsContainer && (Gem != null) && Gem.IsMovable());
    }
    
    public bool IsEmptyContainer()
    {
      return (IsContainer && (Gem == null));
    }

    public bool IsAcceptingUpstream()
    {
      return IsEmptyContainer() && !IsLocked;
    }
      
    /// <summary>
    /// Fills diagonally only when no gem can reach the cell from straight above and the Left bit is
    /// set. The interleave rule must also not hand this gem to the right-side source.
    /// </summary>
    public bool IsAcceptingDiagonalLeft()
    {
      return (IsEmptyContainer() && 
              !IsLocked && 
              !CanBeFilledVertically() && 
              ((UpstreamConnection & (int)UpstreamConnectionFlag.Left) > 0) &&
              !InterleaveRight());
    }

    public bool IsAcceptingDiagonalRight()
    {
      return (IsEmptyContainer() && 
              !IsLocked && 
              !CanBeFilledVertically() &&
              ((UpstreamConnection & (int)UpstreamConnectionFlag.Right) > 0));
    }

    /// <summary>
    /// An empty container counts as connectable. A container holding an immobile gem still counts
    /// unless that gem has a blocker with pending HP left.
    /// </summary>
    public bool IsConnectable
    {
      get
      {
        return (IsContainer &&
                ((Gem == null) || !Gem.IsImmobile || (Gem.TryGetNextBlocker() == null)));
      }
    }

    /// <summary>
    /// Walks upward through connectable cells and returns true on a supplying cell type or on a
    /// movable gem not pending destruction. It returns false when the walk ends, e.g. an empty
    /// container above with a movable gem two cells up returns true on the second step.
    /// </summary>
    private bool CanBeFilledVertically()
    {
      for (CellElement cell = Upstream; cell != null && cell.IsConnectable; cell = cell.Upstream)
      {
        if (cell.CellType == Match3.CellType.Emitter || cell.CellType == Match3.CellType.Export)
        {
          return true;
        }
        else if (cell.HasGem() && cell.Gem.IsImmobile && cell.Gem.TryGetNextBlocker() != null)
        {
          // cell contains an immobile gem that also has blockers
          return false;
        }
        else if (cell.HasMovableGem() && !cell.Gem.IsPendingDestruction)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Alternates diagonal feeding. If this cell was last filled from the left, the right diagonal
    /// also accepts, the upper-right source has a movable gem and the cell to its right is filled,
    /// the left diagonal yields this turn.
    /// </summary>
    private bool InterleaveRight()
    {
      return (_filledFromLeft &&
              IsAcceptingDiagonalRight() &&
              UpstreamRight.HasMovableGem() &&
              UpstreamRight.Downstream.HasGem());
    }
  }
}

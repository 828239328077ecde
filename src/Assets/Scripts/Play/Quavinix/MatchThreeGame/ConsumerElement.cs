/*
 * A cell that reports a consumption whenever it holds a gem and none of its locks is held.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
  public class ConsumerElement : CellElement
  {
    public ConsumerElement(BoardState state, int row, int col) : base(state, row, col)
    {
    }

    public bool CheckForConsumption()
    {
      return ((Gem != null) && !IsLocked);
    }

  }
}

/*
 * Base for every board piece. Each new element takes the next sequential Ruid and is tied to a
 * BoardState, while clone constructors and CopyData carry the Ruid over so copies keep the same
 * identity.
 */
namespace Quavinix.MatchThreeGame
{
  public abstract class BoardElement : DisposableObject
  {
    public enum TypeOfElement
    {
      Cell,
      Gem,
      Blocker,
      Dig,
      Relic,
      Widget,
      Link
    }

    private static int _nextRuid = 0;
    /// <summary>
    /// Returns the counter value before incrementing it, so the first element gets id 0, the next
    /// 1, and so on.
    /// </summary>
    public static int GetNextRuid()
    {
      int nextRuid = _nextRuid;

      _nextRuid++;

      return nextRuid;
    }

    public int Ruid { get; private set; }

    public BoardState State { get; private set; }

    public abstract TypeOfElement ElementType { get; }

    public BoardModel Model { get { return State.Model; } }

    private BoardElement()
    {
    }

    public BoardElement(BoardState state)
    {
      Ruid = GetNextRuid();
      State = state;
    }

    public BoardElement(BoardState state, BoardElement clone)
    {
      State = state;
      Ruid = clone.Ruid;
    }

    public void CopyData(BoardElement that)
    {
      Ruid = that.Ruid;
    }

    public abstract bool IsOnboard { get; }
  }
}

/*
 * An element with no board coordinate that refers to another element by Ruid and reports itself as
 * a Link.
 */
namespace Quavinix.MatchThreeGame
{
  public abstract class LinkedOnboardElement : OnboardElement
  {
    private const int UNDEFINED_LINK = -1;

    public int LinkedRuid { get; private set; }
    
    public LinkedOnboardElement(BoardState state, int link) : 
      base(state, UNDEFINED_COORD, UNDEFINED_COORD)
    {
      LinkedRuid = link;
    }

    public override TypeOfElement ElementType { get { return TypeOfElement.Link; } }
  }
}

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// One step of an evaluated move held by an ActionList; pooled, handed back when the list is reset.
    /// </summary>
    public interface IAction
    {
        void ReturnToPool();
    }
}

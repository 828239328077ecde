using System.Collections.Generic;

namespace Quavinix {
/// <summary>
/// list helpers
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// shuffles the list in place (Fisher-Yates) with the master generator of the RandomService
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        IRandom random = RandomService.Inst.Master;
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }
}
}

namespace Quavinix.MatchThreeGame {
/// <summary>
/// list helpers of the match-3 game: its files import System.Linq inside this namespace, so an extension here is
/// found before System.Linq's Shuffle (which returns a shuffled copy)
/// </summary>
public static class ListExtensions
{
    public static void Shuffle<T>(this List<T> list)
    {
        Quavinix.ListExtensions.Shuffle(list);
    }
}
}

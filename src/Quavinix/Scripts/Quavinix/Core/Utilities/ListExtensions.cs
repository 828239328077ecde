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

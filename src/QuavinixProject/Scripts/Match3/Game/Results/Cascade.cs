/*
 * Holds the MoveResults of a cascade and returns them all to the MoveResult pool on Reset, which
 * also runs from the finalizer.
 */
namespace Quavinix.MatchThreeGame
{
    using System.Collections.Generic;

    public class CascadeList
    {
        public List<MoveResult> Results = new List<MoveResult>();

        public CascadeList() { }

        ~CascadeList()
        {
            Reset();
        }

        public void Reset()
        {
            // The null check lets Reset run even after Results has been set to null.
            if (Results == null) { return; }

            for (int i = 0; i < Results.Count; i++)
            {
                MoveResult.ReturnToPool(Results[i]);
            }

            Results.Clear();
        }

        public void AddResult(MoveResult result)
        {
            Results.Add(result);
        }
    }
}

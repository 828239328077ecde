/*
 * Contents of one board cell: a cell definition name, a tag, dig hit points, three gem name slots,
 * optional ice, chain and box blockers, and whether droppers may be emitted there. The copy
 * constructor duplicates a cell.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class CellContentModel
    {
        public string Name = Match3.NOT_NAMED;
        public int Tag = 1;
        public int DigHP;
        
        /// <summary>
        /// Always three slots, each an empty string until filled.
        /// </summary>
        public string[] Gem = new string[] { string.Empty, string.Empty, string.Empty };

        public BlockerInstanceModel Ice;
        public BlockerInstanceModel Chain;
        public BlockerInstanceModel Box;

        public bool EmitDroppers = true;

        public CellContentModel()
        { }

        /// <summary>
        /// The three gem names are copied into this instance's own array, so later edits to either
        /// Gem array stay separate. Ice, Chain and Box are copied as references, though, so
        /// changing HP on a copy's blocker also changes the original's.
        /// </summary>
        public CellContentModel(CellContentModel clone)
        {
            Name = clone.Name;
            Tag = clone.Tag;
            Gem[0] = clone.Gem[0];
            Gem[1] = clone.Gem[1];
            Gem[2] = clone.Gem[2];

            DigHP = clone.DigHP;

            Ice = clone.Ice;
            Chain = clone.Chain;
            Box = clone.Box;

            EmitDroppers = clone.EmitDroppers;
        }
    }
}

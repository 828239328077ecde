/*
 * Blocker placed on one cell: the name of its blocker definition and the hit points this instance
 * has, starting at 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class BlockerInstanceModel
    {
        public string Name = Match3.NOT_NAMED;
        public int HP = 1;
    }
}

/*
 * Dig element definition that adds nothing to the shared Name and Asset.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class DigModel : BaseElementModel
    {
        public DigModel()
        { }
    }
}

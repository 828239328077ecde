/*
 * Definition of a relic kind: its size, stored by name in JSON, and its singular and plural
 * display names.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class RelicModel : BaseElementModel
    {
        // json properties
        [JsonConverter(typeof(StringEnumConverter))]
        public RelicSize Size = RelicSize._1x2;

        public string GuiName = string.Empty;
        public string GuiNamePlural = string.Empty;
        
        /// <summary>
        /// Members start with an underscore because a C# identifier cannot begin with a digit.
        /// StringEnumConverter writes these exact names, such as "_2x3".
        /// </summary>
        public enum RelicSize { _1x1, _1x2, _2x3, _2x4, _3x4, _3x6, _4x8 }

		public RelicModel() {}

        /// <summary>
        /// Runs from the base constructor too, setting Size back to _1x2, while the display names
        /// are left as they are.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Size = RelicSize._1x2;
        }
    }
}

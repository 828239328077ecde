/*
 * Definition of a gem kind: its effect and color stored by name in JSON, icon and HUD asset names,
 * singular and plural display names, goal image, property names and point value.
 * GoalModel.GetIconName reads GoalImage for gem goals.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class GemModel : BaseElementModel
    {
        // json properties
        // gem effects
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.GemEffect Effect;

        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.Color Color = Match3.Color.Blue;

        public string Icon = string.Empty;
        public string HudGemAsset = Match3.NOT_NAMED;
        public string GuiName = string.Empty;
        public string GuiNamePlural = string.Empty;
        public string GoalImage = string.Empty;

        public List<string> Properties = new List<string>();

        public int Points = 10;

		public GemModel() {}

        /// <summary>
        /// Called from the base constructor too. It resets Icon, Effect, Color and Properties, but
        /// leaves HudGemAsset, GuiName, GuiNamePlural, GoalImage and Points as they were.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Icon = string.Empty;
            Effect = Match3.GemEffect.None;
            Color = Match3.Color.Blue;
            Properties = new List<string>();
        }
    }
}

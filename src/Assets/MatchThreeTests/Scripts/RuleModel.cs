/*
 * Definition of a match rule: a pattern and an effect stored by name in JSON, the color names it
 * applies to, two merge colors, a point multiplier and two spawn names. IsSpawner groups the
 * effects that spawn a bomb.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class RuleModel : BaseElementModel
    {
        // json properties
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.RulePattern Pattern;

        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.RuleEffect Effect;

        // what's the match color
        public List<string> Color = new List<string>();

        /// <summary>
        /// Both merge colors default to RainbowBomb, and Clear does not reset them.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.Color Merge1 = Match3.Color.RainbowBomb;
        
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.Color Merge2 = Match3.Color.RainbowBomb;

        public int PointMultiplier = 1;

        public string SpawnName = Match3.NOT_NAMED;
        public string SpawnName2 = Match3.NOT_NAMED;
        
		public RuleModel() {}

        /// <summary>
        /// True only for the three effects that spawn a linear, radial or rainbow bomb. Clear,
        /// DetonateBomb and DetonateMerged give false.
        /// </summary>
        public bool IsSpawner
        {
            get { return Effect == Match3.RuleEffect.SpawnLinearBomb || Effect == Match3.RuleEffect.SpawnRadialBomb || Effect == Match3.RuleEffect.SpawnRainbowBomb; }
        }

        /// <summary>
        /// Also runs from the base constructor. It resets Color, Pattern, Effect and SpawnName,
        /// while Merge1, Merge2, PointMultiplier and SpawnName2 keep their values.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Color = new List<string>();
            Pattern = Match3.RulePattern.Linear3;
            Effect = Match3.RuleEffect.Clear;
            SpawnName = Match3.NOT_NAMED;
        }
    }
}

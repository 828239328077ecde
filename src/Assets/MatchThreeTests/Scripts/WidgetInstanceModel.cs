/*
 * Settings for one widget on a board, as stored in BoardModel.Widgets: which widget, whether it
 * triggers once, its effect, and fields grouped for spawn and destroy settings. It also holds
 * placement offsets and scales, meter visuals, a goal, gem and blocker names, and bomb weights.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class WidgetInstanceModel
    {
        public string Name;
        public bool TriggerOnce;
        
        /// <summary>
        /// Defaults to SpawnGems, the first WidgetEffect value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.WidgetEffect Effect;
        
        //Spawn
        public int Points;

        //Destroy
        public bool AllowNonTargets ;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.DestroyVisualEffect DestroyEffect ;

        /// <summary>
        /// Only Offset names Vector3Converter; the other Vector3 fields below use the serializer's
        /// default handling.
        /// </summary>
        [JsonConverter(typeof(Vector3Converter))]
        public Vector3 Offset = Vector3.zero;
        public float Scale = 1.0f;
        public float GemScale = 1.0f;

        // sub effects
        public GoalModel Goal = new GoalModel();
        public Vector3 CharScale = Vector3.one;
        public Vector3 CharRotation = Vector3.zero;
        public Vector3 MeterOffset = Vector3.zero;
        public Vector3 MeterScale = Vector3.one;
        public float MeterLerpTime = 0.5f;
        public float MeterFullRotation = -270.0f;
        public int Amount = 1;
        public string SpawnGemName = string.Empty;
        public string TargetGemName = string.Empty;
        public string SpawnBlockerName = string.Empty;
        public bool AllowCollect = true;

        /// <summary>
        /// Defaults to Chain, and SpawnEffect below defaults to Widget.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.BlockerType Blocker = Match3.BlockerType.Chain;

        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.SpawnVisualEffect SpawnEffect = Match3.SpawnVisualEffect.Widget;

        /// <summary>
        /// Starts with the default bomb weights of 40, 40, 20 and 0.
        /// </summary>
        public WeightedBombModel WeightedBombs = new WeightedBombModel();
    }
}

/*
 * Serializable tree describing a regression run: each zone holds levels and each level holds
 * strategies. Zones, levels and strategies each carry a Simulate flag, and each strategy also has
 * a NumSims count. All members are public get/set properties with parameterless constructors, so a
 * JSON serializer can fill them directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavinix.MatchThreeGame.Monte
{
    [Serializable]
    public class RegressionInfo
    {
        public RegressionInfo()
        {
        }

        public string Name
        {
            get; set;
        }

        public List<ZoneInfo> Zones
        {
            get; set;
        }
    }

    [Serializable]
    public class ZoneInfo
    {
        public ZoneInfo()
        {
        }

        public string Name
        {
            get; set;
        }

        public bool Simulate
        {
            get; set;
        }

        public List<LevelInfo> Levels
        {
            get; set;
        }
    }

    [Serializable]
    public class LevelInfo
    {
        public LevelInfo()
        {
        }

        public string Name
        {
            get; set;
        }

        public bool Simulate
        {
            get; set;
        }

        public List<StratInfo> Strats
        {
            get; set;
        }
    }

    [Serializable]
    public class StratInfo
    {
        public StratInfo()
        {
        }

        /// <summary>
        /// The strategy level is written and read as its enum member name, such as "Expert", rather
        /// than as its integer value.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Strat.StratLevel Name
        {
            get; set;
        }

        public bool Simulate
        {
            get; set;
        }

        public int NumSims
        {
            get; set;
        }
    }
}

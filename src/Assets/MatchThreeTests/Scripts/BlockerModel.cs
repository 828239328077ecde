/*
 * Definition of a blocker kind, with its enums stored by name in JSON through StringEnumConverter.
 * It adds a type, icon and image names, a mobility change, maximum hit points and property names
 * to the shared Name and Asset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class BlockerModel : BaseElementModel
    {
        // json properties
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.BlockerType Type;

        public string Icon = string.Empty;

        public string BlockerImage = string.Empty;

        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.MobilityModifier Mobility = Match3.MobilityModifier.NoChange;

        public int MaxHP = 1;

        public List<string> Properties = new List<string>();

		public BlockerModel() {}

        /// <summary>
        /// Runs from the base constructor as well, so every new BlockerModel starts with Type Ice
        /// and MaxHP 1. Icon, BlockerImage, Mobility and Properties are not reset here.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Type = Match3.BlockerType.Ice;
            MaxHP = 1;
        }
    }
}

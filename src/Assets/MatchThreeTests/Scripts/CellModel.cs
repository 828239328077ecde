/*
 * Definition of a cell kind, with its type stored by name in JSON and its color and property names
 * kept as string lists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class CellModel : BaseElementModel
    {
        public string Icon = string.Empty;

        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.CellType Type { get; set; }

        public List<string> Color = new List<string>();
        public List<string> Properties = new List<string>();

		public CellModel() {}

        /// <summary>
        /// Also runs from the base constructor, so a new CellModel gets Icon "Container" (the enum
        /// value's name) in place of the empty initializer, Type Container, and fresh Color and
        /// Properties lists.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Icon = Match3.CellType.Container.ToString();
            Type = Match3.CellType.Container;
            Color = new List<string>();
            Properties = new List<string>();
        }
	}
}

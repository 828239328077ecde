/*
 * Widget definition that adds an intro flag and progression-stage settings to the shared Name and
 * Asset.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    public class WidgetModel : BaseElementModel
    {
		public WidgetModel() {}
        public const int MAX_STAGES = 5;

        public bool HasIntro;

        public bool UseProgressionVisuals;
        public int ProgressStageCount = 4;
        /// <summary>
        /// Holds five thresholds, matching MAX_STAGES, although ProgressStageCount defaults to 4.
        /// The last entry, 9.99, sits well above the others.
        /// </summary>
        public float[] ProgressThreshold = { 0.2f, 0.4f, 0.6f, 0.8f, 9.99f };
    }
}

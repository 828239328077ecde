/*
 * Serializable description of one board: grid size and per-cell contents, difficulty match ranges,
 * relic placements, gem weights, move and time limits, score thresholds, goals, widgets and
 * cosmetic asset names. Cells, GemWeights, Visuals and Goals have no initializer and stay null
 * until assigned, while the other fields carry defaults usable for a new board.
 * GoalModel.GetIconName reads RelicGoalIcon and CarpetName from it when building goal icons.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class BoardModel
    {
        public string GUID = string.Empty;

        public string Name;
        /// <summary>
        /// Both sizes start at -1 until set, and Cells is not allocated from them here.
        /// </summary>
        public int Columns = -1;        
        public int Rows = -1;

        public CellContentModel[,] Cells;

        // difficulty
        public bool UseDifficulty;
        /// <summary>
        /// Each of these four arrays holds three entries, the same count as Match3.Difficulty has
        /// values. The initial and shuffle ranges share the same defaults.
        /// </summary>
        public int[] MinMatchInitial = { 2, 2, 1 };
        public int[] MaxMatchInitial = { 4, 3, 2 };
        public int[] MinMatchShuffle = { 2, 2, 1 };
        public int[] MaxMatchShuffle = { 4, 3, 2 };
        
        // board content
        public bool UseCarpet;
        public bool ContainsRelics;
        public List<string> Relics = new List<string>();
        /// <summary>
        /// One inner list of placements per relic group, each placement being a row, a column and a
        /// rotation.
        /// </summary>
        public List<List<PlacementModel>> RelicSet = new List<List<PlacementModel>>();
        /// <summary>
        /// Returned by GoalModel.GetIconName for CollectRelics goals that use the default icon.
        /// </summary>
        public string RelicGoalIcon = "RelicRelics";

        /// <summary>
        /// Unlike RandomGemWeights below, this list has no initializer, so it is null on a freshly
        /// constructed board.
        /// </summary>
        public List<WeightedGemModel> GemWeights;
        public List<WeightedGemModel> RandomGemWeights = new List<WeightedGemModel>();

        // setting up vitals
        public int Moves = 20;
        public int TimeSeconds = 90;
        
        // scoring
        public int BronzeScore = 1000;
        public int SilverScore = 3000;
        public int GoldScore = 4000;

        public int MaxDroppers = 3;

        public BoardVisualsModel Visuals;

        public bool UsesTimer;
        public bool SkipFinale;

        // goals
        public List<GoalModel> Goals;

        public List<WidgetInstanceModel> Widgets = new List<WidgetInstanceModel>();

        public string GroundName = "DefaultGround";
        /// <summary>
        /// GoalModel.GetIconName appends "Icon" to this for Carpet goals, so the default yields
        /// "DefaultCarpetIcon".
        /// </summary>
        public string CarpetName = "DefaultCarpet";
        public string FrameDir = "Border";
        public int Zone = 1;
        
        // cosmetic
        public string Background = "DefaultBackground";
        public string DefaultIce = string.Empty;
        public string DefaultChain = string.Empty;
        public string DefaultBox = string.Empty;

        // to hook into the FTUE
        public string FTUEStep = string.Empty;
        public string FTUEDialogKey = string.Empty;

    }
}

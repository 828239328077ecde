/*
 * Game-wide tuning values and content registry, serialized with its enum fields stored by name. It
 * holds toggles, default board size, timing, velocity and easing values, coin rewards, finale bomb
 * weights, camera parameters, dialog models and audio names. It also holds the element definition
 * lists and two board indexes: AllBoards maps a board id to its name and bundle, and
 * PlayableBoards lists ids in play order. The Find methods search these by name or id and return
 * null, an empty string or -1 when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class Match3GlobalModel
    {
        // toggles
        public bool UseMixedFalling;
        public bool ShowUIDevButtons;
        public bool ShowLocks;
        public bool ShowConnectivity;
        public bool SkipBanner;
        public bool EnableMerging;

        // board
        public int DefaultColumns = 6;
        public int DefaultRows = 8;

        // sim
        public float SwapThreshold1 = 0.6f;
        public float SwapThreshold2 = 0.6f;
        public float DynamicCheckDelay = 0.5f;
        public float WidgetSpawnDelay = 0.1f;

        // hud
        public float HudWidthPercent = 0.25f;
        public float HudLeftMarginPercent = 0.025f;
        public float HudGemScale = 0.0125f;
        public float HudCoinScale = 0.0125f;

        // scaling
        public float MinCollectArcZ = 4.0f;
        public float MaxCollectArcZ = 10.0f;
        public float PerUnitCollectArcZ = 0.5f;

        public float MaxBoardScale = 1.15f;
        public float MinBoardScale = 0.95f;

        // stars and coins
        public int BronzeStarCoins = 10;
        public int SilverStarCoins = 20;
        public int GoldStarCoins = 30;

        public int Level3StarCoins = 100;

        // end game finale
        public WeightedBombModel FinaleBombWeights = new WeightedBombModel();
        public float FinaleSpawnDelay = 0.1f;
        public int FinaleMaxBombs = 5;

        // animation
        public float SimulationSpeed = 1.0f;
        public float MatchDelay = 0.1f;
        public float TimeBetweenHints = 3.0f;
        public float DropVelocity = 8.0f;
        public float DropAccel = 2.0f;
        public float MaxVelocity = 10.0f;

        // gameplay
        public float CarpetAwardDelay = 0.3f;

        // shuffle
        public float ShuffleRandomDelay = 0.1f;
        public float ShuffleOutDelay = 0.1f;
        public float ShuffleInDelay = 0.1f;

        // relics
        public float RelicExtractionTime = 1.0f;
        public float RelicExtractionZ = -1.0f;
        public float RelicHoldTime = 0.25f;
        public float RelicCollectTime = 0.25f;

        // unblocking
        public float DestroyUnblockTime = 0.1f;
        public float CollectUnblockTime = 0.1f;
        public float CollapseUnblockTime = 0.1f;
        public float CollapseTravelTime = 0.2f;

        // collection
        public float CollectionVelocity = 24.0f;
        public float ExtraMovesVelocity = 20.0f;
        public float ConsumeVelocity = 20.0f;
        public float WidgetCollectVelocity = 20.0f;
        public float CoinVelocity = 20.0f;
        public float FinaleBombVelocity = 20.0f;
        public float WidgetSpawnVelocity = 20.0f;

        // tweening
        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type RelicExtractionEasing;

        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type RelicCollectionEasing;

        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type CollectEasing;

        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type CollapseEasing;

        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type ConsumeEasing;

        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type OutroEasing;

        // match 5s
        public float BombPropogation = 0.1f;

        public float BlastWaveUnblockTime = 0.5f;

        public int MaxRainbowBeams = 3;
        public float RainbowBeamSpacing = 0.3f;
        public float RainbowEndDelay = 0.2f;
        public float RainbowBombSpacing = 0.2f;

        // visuals
        public CameraUtil.DesignParameters CameraParams = new CameraUtil.DesignParameters();

        // dialog models
        public List<UIDialogModel> DialogModels = new List<UIDialogModel>();

        // audio
        [System.NonSerialized]
        public Dictionary<string, string> AudioItemNames = new Dictionary<string, string>();
        public string BackgroundMusic = string.Empty;
        public string SwapSFX = string.Empty;
        public string MatchSFX = string.Empty;
        public string DropSFX = string.Empty;
        public string CollectSFX = string.Empty;

        // scrim
        public string ScrimColor = string.Empty;
        public float ScrimTransitionTime = 1.0f;

        // outro
        public float OutroPanTime = 1.0f;

        // board names
        public List<string> PlayableBoards= new List<string>();
        /// <summary>
        /// Keyed by board id, filled through AddBoard, and searched by FindBoardInfo and
        /// FindBoardGUID.
        /// </summary>
        public Dictionary<string, BoardInfo> AllBoards = new Dictionary<string, BoardInfo>();

        /// <summary>
        /// Name and bundle of one board, the value type stored in AllBoards.
        /// </summary>
        public class BoardInfo
        {
            public string Name;
            public string Bundle;

            public BoardInfo(string name, string bundle)
            {
                Name = name;
                Bundle = bundle;
            }
        }

        // elements
        public List<CellModel> Cells = new List<CellModel>();
        public List<GemModel> Gems = new List<GemModel>();
        public List<BlockerModel> Blockers = new List<BlockerModel>();
        public List<DigModel> Digs = new List<DigModel>();
        public List<RelicModel> Relics = new List<RelicModel>();
        public List<RuleModel> Rules = new List<RuleModel>();

        public List<WidgetModel> Widgets = new List<WidgetModel>();

        /// <summary>
        /// Works on the ScrimColor held by Match3Data.Global and prefixes "#", so the string is
        /// stored without the hash: "000000" becomes "#000000", opaque black. The success flag of
        /// TryParseHtmlString is ignored, so for an unparsable string, including the empty default,
        /// whatever the call leaves in color is returned.
        /// </summary>
        public Color GetScrimColor()
        {
            Color color;
            color = new Color();
            ColorUtility.TryParseHtmlString("#"+Match3Data.Global.ScrimColor, out color);

            return color;
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second call with an id already present throws
        /// ArgumentException instead of replacing the entry.
        /// </summary>
        public void AddBoard(string id, string name, string bundle)
        {
            AllBoards.Add(id, new BoardInfo(name, bundle));
        }

        /// <summary>
        /// Returns the first cell whose Name matches, so later duplicates are never found, and null
        /// when none does. FindGem, FindBlocker, FindDig and FindRelic work the same way on their
        /// own lists. Each Contains method is just its Find result compared with null.
        /// </summary>
        public CellModel FindCell(string name)
        {
            for (int i = 0; i < Cells.Count; ++i)
            {
                if (Cells[i].Name == name)
                    return Cells[i];
            }

            return null;
        }

        public bool ContainsCell(string name)
        {
            return FindCell(name) != null;
        }

        public GemModel FindGem(string name)
        {
            for (int i = 0; i < Gems.Count; ++i)
            {
                if (Gems[i].Name == name)
                    return Gems[i];
            }

            return null;
        }

        public bool ContainsGem(string name)
        {
            return FindGem(name) != null;
        }

        public BlockerModel FindBlocker(string name)
        {
            for (int i = 0; i < Blockers.Count; ++i)
            {
                if (Blockers[i].Name == name)
                    return Blockers[i];
            }

            return null;
        }

        public bool ContainsBlocker(string name)
        {
            return FindBlocker(name) != null;
        }

        public DigModel FindDig(string name)
        {
            for(int i = 0; i < Digs.Count; ++i)
            {
                if (Digs[i].Name == name)
                    return Digs[i];
            }

            return null;
        }

        public bool ContainsDig(string name)
        {
            return FindDig(name) != null;
        }

        public RelicModel FindRelic(string name)
        {
            for(int i = 0; i < Relics.Count; ++i)
            {
                if (Relics[i].Name == name)
                    return Relics[i];
            }

            return null;
        }

        public bool ContainsRelic(string name)
        {
            return FindRelic(name) != null;
        }
        
        /// <summary>
        /// TryGetValue leaves result null for an unknown id, so this returns null instead of
        /// throwing.
        /// </summary>
        public BoardInfo FindBoardInfo(string id)
        {
            BoardInfo result = null;
            AllBoards.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Reverse lookup that scans AllBoards for an entry with both the same name and the same
        /// bundle. It returns the first matching key in enumeration order, or an empty string when
        /// none matches.
        /// </summary>
        public string FindBoardGUID(string name,string bundle)
        {

				foreach (KeyValuePair<string, BoardInfo> entry in AllBoards)
				{
					if (entry.Value.Name == name && entry.Value.Bundle == bundle)
					{
						return entry.Key;
					}
				}
			return string.Empty;
        }

        /// <summary>
        /// Returns -1 when the id is not in PlayableBoards, which FindPlayableBoardGuid turns into
        /// an empty string.
        /// </summary>
        public int FindBoardIndex(string boardGuid)
        {
            return PlayableBoards.IndexOf(boardGuid);
        }

        /// <summary>
        /// Returns an empty string for -1 and for any index at or past the end of PlayableBoards.
        /// </summary>
        public string FindPlayableBoardGuid(int index)
        {
            if (index != -1 && index < PlayableBoards.Count)
                return PlayableBoards[index];
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the id after boardGuid in PlayableBoards, or boardGuid itself when it is the
        /// last one. An unknown id gives index -1, so the first board comes back. With [A, B, C], A
        /// gives B, C gives C and X gives A; with an empty list the input is returned.
        /// </summary>
        public string FindNextPlayableBoardGuid(string boardGuid)
        {
            var index = PlayableBoards.IndexOf(boardGuid);
            return (index + 1 < PlayableBoards.Count) ? PlayableBoards[index + 1] : boardGuid;
        }
    }
}

/*
 * Unity entry point for the Monte Carlo level run. On Start it deserializes the global match-three
 * settings from the global TextAsset with Json.NET, initialises the random service and Match3Data
 * with them, then calls Main.SingleLevelMain. Start reads only global among the fields here.
 */
using UnityEngine;
using Newtonsoft.Json;
using static Quavinix.MatchThreeGame.Match3;
using static Quavinix.MatchThreeGame.Monte.Strat;

namespace Quavinix.MatchThreeGame.Monte
{
    public class MonteCarloRoot : MonoBehaviour
    {
        public enum Mode
        {
            simulate,
            fall,
            checkDynamicMatches,
            findMoves,
            playMove
        }

        public string Zone;
        public string Level;
        public StratLevel StratLevel;

        public string fileInfoFile;
        public string GemListFile;
        public int NumSims, PlayUntilWinMaxMoves = 50;
        public bool PlayUntilWin;
        public bool ForceEmit;
        public bool DebugMode;
        public TextAsset global;

        public Mode mode;

        // Use this for initialization
        void Start()
        {
            Match3GlobalModel GlobalModel = JsonConvert.DeserializeObject<Match3GlobalModel>(global.text);
            RandomService.Inst.Initialize();
            Match3Data.Initialize(GlobalModel);
            Main.SingleLevelMain();
        }
    }

}

/*
 * On Start, reads the global Match3 model from the assigned TextAsset, initializes the random
 * service and Match3Data with it, and then hands control to Main.RegressionMain.
 */
using System.Collections.Generic;
using static Quavinix.MatchThreeGame.Match3;
using Newtonsoft.Json;
using Quavinix.MatchThreeGame.Monte;
using UnityEngine;

namespace Quavinix.MatchThreeGame.Monte
{
    public class TestingRoot: MonoBehaviour
    {
        public List<string> RegressionFiles;
        public string fileInfoFile;
        public int PlayUntilWinMaxMoves = 50;
        public bool PlayUntilWin;
        public TextAsset global;

        void Start()
        {
            var tempGlobal = JsonConvert.DeserializeObject<Match3GlobalModel>(global.text);
            RandomService.Inst.Initialize();
            Match3Data.Initialize(tempGlobal);
            Main.RegressionMain();
        }
    }
}

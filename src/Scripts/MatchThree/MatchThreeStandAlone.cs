using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Quavinix.MatchThreeGame;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Class that gets put on core Game template prefab that allows the Match3Player to run
    /// concurrently to other systems and will require a level to be passed in
    /// </summary>
    public class MatchThreeStandAlone  : QuavinixApp
    {
        //serialized fields
        public GameObject PlayerRoot = null;
        public TextAsset StandAloneBoard = null;

        //start
        private void Start()
        {
        } 

    } //end class
} //end namespace

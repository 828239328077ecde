/*
 * Drives a demo scene for match-three play. Start loads the global match-three JSON, shared data,
 * dialog bundles and the store, then labels twelve buttons with the names of twelve board assets.
 * ButtonPressed takes the board JSON for a slot, hides the splash UI and main camera, subscribes
 * to the game-over event, and creates and starts a player. OnGameOver undoes each of those steps.
 * The game-over handler is added for each game and removed when that game ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Quavinix.MatchThreeGame;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Class that controls all the demo functionality in StackMatch
    /// It will set up everything needed for the match3 gameplay from initialization to gameover
    /// </summary>
    public class MatchThreeDemo  : QuavinixApp
    {
        //demo states
        private enum DemoState
        {
            Splash = 0,
            Playing = 1,
            GameOver = 2,
        }

        //serialized fields
        public GameObject SplashRoot = null;
        public GameObject PlayerRoot = null;
        public Camera MainCamera = null;
        public TextAsset config = null;
        /// <summary>
        /// Global match-three settings as JSON, deserialized in Start.
        /// </summary>
        public TextAsset global = null;
        /// <summary>
        /// Each slot holds a board's JSON; its asset name becomes the label of the Text with the
        /// same number, and ButtonPressed uses the same index.
        /// </summary>
        public TextAsset Slot0 = null;
        public TextAsset Slot1 = null;
        public TextAsset Slot2 = null;
        public TextAsset Slot3 = null;
        public TextAsset Slot4 = null;
        public TextAsset Slot5 = null;
        public TextAsset Slot6 = null;
        public TextAsset Slot7 = null;
        public TextAsset Slot8 = null;
        public TextAsset Slot9 = null;
        public TextAsset Slot10 = null;
        public TextAsset Slot11 = null;

        public Text Text0;
        public Text Text1;
        public Text Text2;
        public Text Text3;
        public Text Text4;
        public Text Text5;
        public Text Text6;
        public Text Text7;
        public Text Text8;
        public Text Text9;
        public Text Text10;
        public Text Text11;

        //start
        private void Start()
        {
            // The global model is parsed and handed to Match3Data before the shared global data
            // loads.
            Match3GlobalModel model = JsonConvert.DeserializeObject<Match3GlobalModel>(global.text);
            Match3Data.Initialize(model);
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            UIDialogManager.Initialize();
            // Reads the dialog models from M3GlobalData, so it must follow LoadMatch3GlobalData.
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.M3GlobalData.DialogModels);
            // The store bridge is taken from this same GameObject.
            StoreManager.Initialize(GetComponent<UnityIAPStoreBridge>());
            Text0.text = Slot0.name;
            Text1.text = Slot1.name;
            Text2.text = Slot2.name;
            Text3.text = Slot3.name;
            Text4.text = Slot4.name;
            Text5.text = Slot5.name;
            Text6.text = Slot6.name;
            Text7.text = Slot7.name;
            Text8.text = Slot8.name;
            Text9.text = Slot9.name;
            Text10.text = Slot10.name;
            Text11.text = Slot11.name;
        }

        //callback from button - store and play
        public void ButtonPressed(int slot)
        {
            // Presses are ignored until the app reports Running.
            if(QuavinixApp.Status != QuavinixApp.AppStatus.Running)
            {
                return;
            }

            string currentBoard = null;

            // Slots 0 to 11 map to Slot0 through Slot11.
            switch(slot)
            {
                case 0:
                {
                    currentBoard = Slot0.text;
                    break;
                }
                case 1:
                {
                    currentBoard = Slot1.text;
                    break;
                }
                case 2:
                {
                    currentBoard = Slot2.text;
                    break;
                }
                case 3:
                {
                    currentBoard = Slot3.text;
                    break;
                }
                case 4:
                {
                    currentBoard = Slot4.text;
                    break;
                }
                case 5:
                {
                    currentBoard = Slot5.text;
                    break;
                }
                case 6:
                {
                    currentBoard = Slot6.text;
                    break;
                }
                case 7:
                {
                    currentBoard = Slot7.text;
                    break;
                }
                case 8:
                {
                    currentBoard = Slot8.text;
                    break;
                }
                case 9:
                {
                    currentBoard = Slot9.text;
                    break;
                }
                case 10:
                {
                    currentBoard = Slot10.text;
                    break;
                }
                case 11:
                {
                    currentBoard = Slot11.text;
                    break;
                }
            }

            // The splash UI and this scene's camera are turned off while the board plays, and
            // OnGameOver turns both back on.
            SplashRoot.SetActive(false);
            MainCamera.enabled = false;
            // Subscribed once per game and removed in OnGameOver, so repeated games do not stack
            // handlers.
            Match3Player.GameOverEvent += OnGameOver;
            // The chosen board JSON becomes a BoardModel that is played at Normal difficulty.
            Match3Player.CreatePlayer(JsonConvert.DeserializeObject<BoardModel>(currentBoard), Match3.Difficulty.Normal);
            Match3Player.StartGame(false, 0, null, false);
        }

        //called when player is over
        private void OnGameOver(Match3Player.GameResults results)
        {
            //destroy everything
            Match3Player.GameOverEvent -= OnGameOver;
            // The handler is already removed before the player is destroyed and dialogs are
            // closed; the splash then returns so another slot can be chosen.
            Match3Player.DestroyPlayer();
            UIDialogManager.CloseAllOpenDialogs();
            SplashRoot.SetActive(true);
            MainCamera.enabled = true; 
        }
    } //end class
} //end namespace

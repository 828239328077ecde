/*
 * Runs one match-three game through a scene object held as the static Instance. CreatePlayer loads
 * the zone's asset bundle, builds the game state, fills the view and swaps the preloaded dialog
 * bundles. StartGame then records the start time and starts the state and the music, and Unity's
 * Update drives the state's simulation each frame. OnGameOver packs the outcome into GameResults,
 * raises GameOverEvent and logs analytics. DestroyPlayer disposes the state, the view and the
 * bundle, and RestartGame chains destroy, create and start with the previous settings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    using UnityEngine;
    using System.Collections.Generic;

    public class Match3Player : DisposableBehaviour
    {
        public struct GameResults
        {
            public enum ResultType
            {
                Winner,
                Loser,
                Draw,
                Quit
            }

            [JsonConverter(typeof(StringEnumConverter))]
            public ResultType Result;
            public int Score;
            public int Stars;
            public int CoinsFromBombs;
            public int CoinsFromStars;
            public float TotalTimePlayed;
            public int SlingshotBoostsUsed;
            public int ShuffleBoostsUsed;
            public bool PreviouslyBeaten;
            public bool SkipFinale;
            public string BoardGuid;
        }

        public static Match3Player Instance { get; private set; }
        public static event Action<GameResults> GameOverEvent;
        public static event Action ExitEvent;

        /// <summary>
        /// Also true when a player exists but has no State.
        /// </summary>
        public static bool IsEndOfGameInProcess => Instance != null && (Instance.State == null || Instance.State.IsEndOfGameInProcess);

        public Match3.Difficulty Difficulty { get; private set; }
        public Match3State State { get; private set; }
        public Match3View View;
        public string ZoneBundleName { get; private set; }

        /// <summary>
        /// Set by OnPlayerQuit, so OnGameOver reports Quit whatever the HUD state is.
        /// </summary>
        private bool _playerQuit;
        
        float startGameTimestamp;
        float gameOverTimeStamp;

        public Match3Player()
        {
        }

        public static Match3Player CreatePlayer(BoardModel board, Match3.Difficulty difficulty)
        {
            // Reuses the object already in the scene, which must exist, since every line below
            // dereferences Instance.
            Instance = FindObjectOfType<Match3Player>();

            // The zone number is padded to two digits: zone 7 loads "m3zone07".
            Instance.ZoneBundleName = "m3zone" + board.Zone.ToString("00");
            AssetManager.LoadBundle(Instance.ZoneBundleName);

            Instance.State = new Match3State(board, difficulty);
            Instance.View.Populate(Instance.State);
            Instance._playerQuit = false;
            // Reset so the same scene object can be disposed again after an earlier DestroyPlayer.
            Instance.Disposed = false;

            // Load the DialogModels after m3 state and view are established...
            //... for stability purposes
            if (UIDialogManager.Instance != null && GlobalGameDataManager.Instance != null)
            {
                UIDialogManager.UnloadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
                UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.M3GlobalData.DialogModels);
            }

            return Instance;
        }

        /// <summary>
        /// Does nothing when no player exists; otherwise it disposes the player and clears
        /// Instance, so later calls see no game.
        /// </summary>
        public static void DestroyPlayer()
        {
            if (Instance == null)
            {
                return;
            }


            Instance.Dispose();
            Instance = null;
        }

        protected override void CustomDispose()
        {

            // Returns early when Disposed is already set, so the bundle, view and state are
            // released at most once.
            if (Disposed)
            {
                return;
            }

            if (Instance != null)
            {
                AssetManager.UnloadBundle(Instance.ZoneBundleName);
            }

            if (View != null)
            {
                View.Dispose();
            }

            if (State != null)
            {
                State.Dispose();
            }
        }

        public static void StartGame(bool previouslyBeaten, int previousStars, List<Match3.Color> pregamePowerups, bool skipFinale)
        {
            // Compared with the game-over stamp in GetTotalTimePlayed.
            Instance.startGameTimestamp = Time.time;
            Instance.State.StartGame(previouslyBeaten, previousStars, pregamePowerups, skipFinale);
            AudioController.PlayMusic("Match3BackgroundMusic");
        }

        public static void RestartGame(List<Match3.Color> pregamePowerups, bool skipFinale)
        {
            // These are read before DestroyPlayer, which disposes State.
            bool previouslyBeaten = Instance.State.PreviouslyBeaten;
            int previousStars = Instance.State.PreviousStars;
            Match3.Difficulty oldDifficulty = Instance.State.Difficulty;
            BoardModel model = Instance.State.Model;
            DestroyPlayer();
            CreatePlayer(model, oldDifficulty);
            StartGame(previouslyBeaten, previousStars, pregamePowerups, skipFinale);
        }

        public static void ApplyPreviousGameResults(GameResults results)
        {
            Instance.State.TryApplyPreviousGameResults(
                results.Result == GameResults.ResultType.Winner,
                results.Stars);
        }

        public static void FireOnExitEvent()
        {
            if (ExitEvent != null)
            {
                ExitEvent();
            }
        }

        // Called when the user quits; ends the game with a Quit result.
        public void OnPlayerQuit()
        {
            // Set before OnGameOver so the result is Quit; ExitEvent fires after GameOverEvent.
            _playerQuit = true;
            OnGameOver();

            FireOnExitEvent();
        }

        /// <summary>
        /// Builds results only when GameOverEvent has subscribers, and the analytics logging sits
        /// inside the same check. Quit takes priority over the HUD state, then Winner, then
        /// OutOfShuffles as Draw; anything else counts as Loser.
        /// </summary>
        public void OnGameOver()
        {
            gameOverTimeStamp = Time.time;
            if (GameOverEvent != null)
            {
                GameResults results = new GameResults();

                if (_playerQuit)
                {
                    results.Result = GameResults.ResultType.Quit;
                }
                else if (State.Board.Hud.State == HudState.PlayState.Winner)
                {
                    results.Result = GameResults.ResultType.Winner;
                }
                else if (State.Board.Hud.State == HudState.PlayState.OutOfShuffles)
                {
                    results.Result = GameResults.ResultType.Draw;
                }
                else
                {
                    results.Result = GameResults.ResultType.Loser;
                }

                results.SlingshotBoostsUsed = State.TotalSlingshotBoost;
                results.ShuffleBoostsUsed = State.TotalShuffleBoost;
                results.Score = State.Board.Hud.Score.Value;
                results.Stars = State.Board.Hud.Stars.Value;
                results.CoinsFromBombs = State.Board.Hud.FinaleCoins.Value;
                results.CoinsFromStars = State.CoinsFromStars;
                results.PreviouslyBeaten = State.PreviouslyBeaten;
                results.SkipFinale = State.SkipFinale;
                results.BoardGuid = State.Board.Model.GUID;
                results.TotalTimePlayed = GetTotalTimePlayed();

                GameOverEvent(results);

                if (PlayerDataManager.Instance != null)
                {
                    HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager)
                        .GetPlayerModel();
                    HugoAnalyticsHelper.LogLevelEnd(State, playerModel, results);

                    // The board index is turned into a one-based level number for logging.
                    HugoAppsFlyerManager.LogLevelEnd(
                        GlobalGameDataManager.M3GlobalData.FindBoardIndex(results.BoardGuid) + 1,
                        results.Stars);
                }
            }
        }

        /// <summary>
        /// Nothing runs until CreatePlayer has set State.
        /// </summary>
        private void Update()
        {
            if (State == null)
            {
                return;
            }

            State.SimulationUpdate(Time.deltaTime);
        }

        private void OnDestroy()
        {
            // Destroying the object disposes it as well.
            Dispose();
        }

        /// <summary>
        /// Seconds between StartGame and the latest OnGameOver: a start at 12.0 and a game over at
        /// 192.5 give 180.5.
        /// </summary>
        public float GetTotalTimePlayed()
        {
            return gameOverTimeStamp - startGameTimestamp;
        }
    }
}

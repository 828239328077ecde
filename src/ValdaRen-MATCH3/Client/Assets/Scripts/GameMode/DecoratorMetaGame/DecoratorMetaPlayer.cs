/*
 * Creates and holds the single meta-game player object and the parts it owns. Create builds the
 * object under an anchor, stores it as the static Instance, initializes it and keeps its root
 * alive across scene loads. Initialize adds the action handler and task manager components, swaps
 * the preloaded dialog bundles from the match-3 set to the meta set, and builds the scene state
 * and view. StartGame and LoadGame are then called on that instance. DestroyPlayer tears it down
 * and clears Instance.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using UnityEngine;

namespace Quavinix.DecoratorMetaGame
{
    public class DecoratorMetaPlayer: MonoBehaviour
    {
        /// <summary>
        /// Set only by Create and cleared only by DestroyPlayer.
        /// </summary>
        public static DecoratorMetaPlayer Instance { get; private set; }
        public SceneModel Scene { get; private set; }
        public DecoratorMetaSceneView View { get; private set; }
        public DecoratorMetaSceneState State { get; private set; }
        public ActionHandler SequenceHandler { get; private set; }

        public TaskManager TaskManager { get; private set; }

        public static DecoratorMetaPlayer Create(SceneModel scene, Transform anchor)
        {
            Instance = ObjectUtil.CreateObjectWithComponent<DecoratorMetaPlayer>("Player", anchor.transform);
            Instance.Initialize(scene);
            DontDestroyOnLoad(Instance.transform.root.gameObject);
            return Instance;
        }

        public static void DestroyPlayer()
        {
            // Returns without effect when no player exists, so repeated calls do nothing.
            if (Instance == null)
            {
                return;
            }

            DestroyObject(Instance.transform.root.gameObject);
            DestroyObject(Instance.gameObject);
            Instance.Dispose();
            Instance = null;
        }

        public void Initialize(SceneModel scene)
        {
            // The action handler is created first because the task manager receives it in its
            // Initialize call.
            SequenceHandler = gameObject.AddComponent<ActionHandler>();
            SequenceHandler.Initialize(scene);

            TaskManager = gameObject.AddComponent<TaskManager>();
            var playerDataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
            TaskManager.Initialize(gameObject, playerDataManager.GetPlayerModel(), GlobalGameDataManager.MetaTasksModel, SequenceHandler);

            // The match-3 dialog preloads are unloaded before the meta ones are loaded.
            UIDialogManager.UnloadBundlePreLoad(GlobalGameDataManager.M3GlobalData.DialogModels);
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);

            Scene = scene;
            State = new DecoratorMetaSceneState(scene, DecoratorMetaSceneState.SimulationType.NormalGame);
            View = DecoratorMetaSceneView.Create(transform);
            View.Initialize(scene, State);
        }

        protected void Dispose()
        {
            View.Dispose();
            // Stopping the current action clears its completion delegate before the handler
            // component is destroyed.
            SequenceHandler.StopCurrentAction();
            DestroyImmediate(SequenceHandler);

            DestroyImmediate(TaskManager);
            DestroyImmediate(Instance.gameObject);
        }

        public void StartGame()
        {
            FunnelAnalyticsManager.FireFunnelEvent("00700_meta_init");
            State.StartGame();
            TaskManager.OnStartGame();
            AudioController.PlayMusic(Scene.BackgroundMusicName, 1f, 0f, 0f);
        }

        public void LoadGame(HugoPlayerModel setupInfo)
        {
            View.LoadScene(setupInfo);
            GiftingManager.Instance.Refresh();
        }
    }
}

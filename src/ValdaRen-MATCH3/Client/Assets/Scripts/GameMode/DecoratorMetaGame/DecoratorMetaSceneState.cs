/*
 * Holds the meta scene's model, its simulation mode and an observable play phase that starts at
 * WaitingToStart. StartGame moves the phase to GameStart. Under MonteCarlo simulation, where
 * visuals are skipped, StartGame also calls OnGameStartComplete right away.
 */
using UnityEngine;

namespace Quavinix.DecoratorMetaGame
{
    public class DecoratorMetaSceneState
    {
        public enum PlayPhase
        {
            WaitingToStart,
            GameStart,
        }

        public enum SimulationType
        {
            NormalGame,
            AutoPlay,
            MonteCarlo
        }

        public DecoratorMetaSceneState(SceneModel scene, SimulationType simulation)
        {
            Model = scene;
            Simulation = simulation;
            // Observable, so listeners see the phase change from WaitingToStart to GameStart.
            Phase = new ObservableValue<PlayPhase>();
            Phase.Value = PlayPhase.WaitingToStart;
        }

        public SceneModel Model { get; private set; }
        public SimulationType Simulation { get; private set; }
        public ObservableValue<PlayPhase> Phase { get; private set; }

        /// <summary>
        /// Only MonteCarlo skips visuals; NormalGame and AutoPlay do not.
        /// </summary>
        public bool SkipVisuals { get { return Simulation == DecoratorMetaSceneState.SimulationType.MonteCarlo; } }

        public void StartGame()
        {
            Phase.Value = PlayPhase.GameStart;

            if (SkipVisuals)
            {
                OnGameStartComplete();
            }
        }

        public void OnGameStartComplete()
        {
        }
    }
}

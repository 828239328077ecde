using System;
using System.Collections.Generic;
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// Creates the match-three player from a BoardModel. The model is either passed in or read from
    /// a bundle in the constructor.
    /// </summary>
    public class CreateBoardTask : Task
    {
        private BoardModel _pendingBoardModel;

        public string BundleContextKey = string.Empty;

        /// <summary>
        /// Tasks;
        /// 1. begin Match Game Session... 
        /// 2. Create game
        /// </summary>
        /// <param name="name"></param>
        /// <param name="pendingBoardModel"></param>
        public CreateBoardTask(string name , BoardModel pendingBoardModel) : base(name)
        {
            _pendingBoardModel = pendingBoardModel;

            // These funnel events fire when the task is constructed, not when it executes. They
            // close the match-load timer, mark the start of the data load and start the
            // data-load-finish timer.
            FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01200_match_load_finish");
            FunnelAnalyticsManager.FireFunnelEvent("01300_match_data_load_start");
            FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01400_match_data_load_finish");

            // CustomExecute initialises Match3Data again before creating the player.
            Match3Data.Initialize(GlobalGameDataManager.M3GlobalData);
        }
        private string bundleName = string.Empty;
        private string boardName = string.Empty;
        public CreateBoardTask ( string name , string bundleName , string boardName ) : base ( name )
        {
            _pendingBoardModel = null;

            // Loading needs both names. If either is an empty string, nothing is loaded and
            // _pendingBoardModel stays null.
            if (bundleName != string.Empty && boardName != string.Empty)
            {
                // The bundle is kept loaded only long enough to read the board JSON, then
                // unloaded.
                AssetManager.LoadBundle(bundleName);
                _pendingBoardModel = AssetManager.LoadJson<BoardModel>(bundleName, boardName);

                // The board is published globally before its bundle is unloaded.
                GlobalGameDataManager.SetPendingBoard(_pendingBoardModel);

                AssetManager.UnloadBundle(bundleName);
            }

            // Same funnel sequence as the other constructor, so the choice of constructor does not
            // change analytics.
            FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01200_match_load_finish");
            FunnelAnalyticsManager.FireFunnelEvent("01300_match_data_load_start");
            FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01400_match_data_load_finish");
        }

        protected override void CustomExecute()
        {
            Match3Data.Initialize(GlobalGameDataManager.M3GlobalData);
            // Receives the pending model even when neither constructor loaded one.
            Match3Player.CreatePlayer(_pendingBoardModel, Match3.Difficulty.Normal);

            // Applied to the root of the player's hierarchy so the whole board survives scene
            // loads; Unity's DontDestroyOnLoad works on root objects.
            GameObject.DontDestroyOnLoad(Match3Player.Instance.gameObject.transform.root.gameObject);
            // Player creation here is synchronous, so the task finishes within the same call.
            OnCreatePlayerComplete();
        }

        private void OnCreatePlayerComplete()
        {
            MarkAsFinished();
        }
    }

    /// <summary>
    /// Provides logic for a compound task that depends on the completion of other tasks and/or conditions.
    /// </summary>
    public class DependentTask : Task
	{
        // PUBLIC

        public DependentTask( string name , params ITask[] list ) : base( name )
        {
            // A call with no tasks yields an empty array, so completion then waits on an AndToggle
            // with no members.
            Construct(list);
        }

        public DependentTask( string name , AndToggle toggles ) : base( name )
        {
            // With no task dependencies, completion depends only on these toggles.
            _depToggles = toggles; // not used with tasks, but useful if you want to test on, before starting
            // An explicit null for the params array arrives as null, taking the toggles-only
            // branch.
            Construct(null);
        }

        public DependentTask( string name , AndToggle toggles , params ITask[] list ) : base( name )
        {
            _depToggles = toggles;
            Construct(list);
        }

		// PROTECTED

        protected List<ITask> _depTasks;
        protected AndToggle _depToggles;
        protected AndToggle _depComplete;
        protected float _totalWeight;

        /// <summary>
        /// Uses the list passed in constructor to build the toggle collections.
        /// </summary>
        protected void Construct( params ITask[] list )
        {
            if( list != null )
            {
                _depTasks = new List<ITask>(list);
                // Capacity only, with one extra slot when toggles are present. Three tasks plus
                // toggles reserve 4.
                int slots = _depToggles == null ? _depTasks.Count : _depTasks.Count + 1;    // add one for toggle dependencies (just in case)
                var togglelist = new List<Toggle>(slots);
                for (int i = 0; i < _depTasks.Count; i++)
                {
                    togglelist.Add(_depTasks[i].FinishedFlag); // collect "completion" toggles
                    // Sums the children's weights. Weights 1, 1 and 2 give 4.
                    _totalWeight += _depTasks[i].ProgressWeight;
                }
                if( _depToggles != null )
                    togglelist.Add( _depToggles );     // combine toggle dependencies as well as task

                // Completes only when every child's FinishedFlag and the extra toggles are all
                // true.
                _depComplete = new AndToggle(togglelist);       // all tasks must finish...
            }
            else
            {
                // no tasks, at least use "Toggles"
                var togglelist = new List<Toggle>(1);
                // Toggles-only dependency: completion waits solely on _depToggles.
                togglelist.Add(_depToggles);
                _depComplete = new AndToggle(togglelist);
            }
        }

        public override void Start( )
        {
            // Stays Waiting until the dependencies complete. Executing is set in
            // OnDependenciesComplete.
            Status = TaskUtil.Status.Waiting;
            Profile.StartWaiting();
            Subscribe();
            if( _depTasks != null ) // start at the right time but after subscribing to avoid missing events
            {
                for (int i = 0; i < _depTasks.Count; i++)
                {
                    _depTasks[i].Start();
                }
            }
        }

        // PRIVATE

        protected void Subscribe()
        {
            if( _depTasks != null )
            {
                for (int i = 0; i < _depTasks.Count; i++)
                {
                    _depTasks[i].ProgressEvent += OnChildTaskProgress;
                }
            }
            _depComplete.ChangedEvent += OnDependenciesComplete; // event driven...
        }

        protected void Unsubscribe()
        {
            if( _depTasks != null )
            {
                for (int i = 0; i < _depTasks.Count; i++)
                {
                    _depTasks[i].ProgressEvent -= OnChildTaskProgress;
                }
            }
            _depComplete.ChangedEvent -= OnDependenciesComplete;
        }

        // event handler that is called by subtasks
        protected void OnChildTaskProgress( ITask task )
        {
            Debug.LogFormat("Task progress {0} {1}" , task.Name , task.Progress );
        }

        /// <summary>
        /// Called when dependency toggles transition from false to true.
        /// </summary>
        protected void OnDependenciesComplete( Toggle toggle )
        {
            Profile.StartExecution();
            Status = TaskUtil.Status.Executing;
            // Deferred by one frame, so CustomExecute runs after the current change notification
            // has finished.
            Updater.ExecuteNextFrame( CustomExecute );
        }
    }
}

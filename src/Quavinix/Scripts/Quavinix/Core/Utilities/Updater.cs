using UnityEngine;
using System;
using System.Collections.Generic;

namespace Quavinix
{
    /// <summary>
    /// All state is static, so every active Updater component processes the same lists each frame.
    /// Initialize must run before AddAction, because the lists are created there.
    /// </summary>
    public class Updater : MonoBehaviour 
	{
		static bool _initialized;
		static List<IUpdateable> _actions;
        static List<IUpdateable> _lateActions;
		static List<IUpdateable> _actionsThisFrame;
		static List<IUpdateable> _finishedActions;

		/// Defines when a game should stop updating every frame or should only updat at fixed intervals.
		public enum ChronoStyle
		{
			Unlimited	=0,
			Limited		=1,
			Fixed 		=2
		}

        /// <summary>
        /// Every game has an ideal, minimal frame rate. If a frame takes too long
        /// neither the long or the shart style will be able to meet expectations.
        /// By default we use a 60 frames per second limit.
        /// </summary>
        public const float DEFAULT_TIME_THRESHOLD_SEC =0.016666668f;
        const int STARTING_CAPACITY = 16;   // the starting capacity of the container holding the actions.
		/// <summary>
		/// This is a cap per list, per Update or LateUpdate call.
		/// </summary>
		const int MAX_ACTIONS_PER_FRAME = 128;
		
        /// <summary>
        /// defines how the frame delta handed to the actions is computed
        /// </summary>
		public static ChronoStyle TimeStyle { get; set;}

		public static float TimeThreshold{ get; private set; }

		public static bool Enabled{ get; set; }
		
		public static bool ProcessingAction{ get; protected set;}
		
		/// <summary>
		/// Initialize Updater with the given timeStyle and specified frame rate
		/// </summary>
		/// <param name="timeStyle">Normally the Unlimited style is used. 
        /// Consider the relism that a programmer cannot account for how many IUpdatable objects 
        /// will be created in a single application, and a large enough group will overflow the Limited
        /// time frame from completing their updates.</param>
		/// <param name="timeThreshold">the time in seconds of one frame.</param>
		public void Initialize(ChronoStyle timeStyle = ChronoStyle.Unlimited, float timeThreshold = DEFAULT_TIME_THRESHOLD_SEC)
        {
            // Pending actions are cleared without being disposed, so their handles are not
            // returned to the pool.
            Uninitialize();

            _initialized = true;
			_actions 			= new List<IUpdateable>(STARTING_CAPACITY);
            _lateActions = new List<IUpdateable>(STARTING_CAPACITY);
			_finishedActions 	= new List<IUpdateable>(STARTING_CAPACITY);
            _actionsThisFrame 	= new List<IUpdateable>(MAX_ACTIONS_PER_FRAME);
		
			TimeStyle = timeStyle;
			TimeThreshold = timeThreshold;
			Enabled = true;
		}
	
        /// <summary>
        /// Uninitialize, removes all pending update tasks.
        /// </summary>
		public void Uninitialize()
		{
			if (_initialized)
			{   
				_actions.Clear();
                _lateActions.Clear();
				_finishedActions.Clear();
				_initialized = false;
			}
			Enabled = false;
		}

		/// <summary>
		/// clears all of the queues
		/// </summary>
		public void Reset()
		{
			// Always returns to Unlimited with the default threshold, whatever style was set
			// before.
			Uninitialize();
			Initialize(ChronoStyle.Unlimited, DEFAULT_TIME_THRESHOLD_SEC);
		}
		
        /// <summary>
        /// process the action list on update
        /// </summary>
		void Update () 
		{
            ProcessActions(_actions);
		}

        /// <summary>
        /// process the action list on lateUpdate
        /// </summary>
        void LateUpdate () 
		{
            ProcessActions(_lateActions);
		}
		
		// executes the queued actions of the given list
        protected void ProcessActions(List<IUpdateable> list)
        {
            if (!Enabled || list.Count == 0) { return; }

            ProcessingAction = true;  // this causes new actions to be created opposed to being reused from the pool

            // The processed batch is moved to the end of the list, giving round-robin order. With
            // 200 actions, one frame runs 0 to 127, and the next runs 128 to 199 and then 0 to 55.
            // Actions added while the batch runs land after it, so they wait at least until the
            // next call.
            int count = (list.Count < MAX_ACTIONS_PER_FRAME) ? list.Count : MAX_ACTIONS_PER_FRAME;
            for (int i = 0; i < count; i++)
            {
                _actionsThisFrame.Add(list[i]);
            }
            list.RemoveRange(0, count);
            list.AddRange(_actionsThisFrame);

            for (int i = 0; i < _actionsThisFrame.Count; i++)
            {
                var action = _actionsThisFrame[i];
                // Each action receives only this frame's delta. An action skipped by the 128 cap
                // gets no delta for that frame, so its timing stretches when the list is longer
                // than the cap.
                if (action.InternalUpdate(GetTimeDelta()))
                {
                    _finishedActions.Add(action);
                }
            }
            _actionsThisFrame.Clear();

            for (int i = 0; i < _finishedActions.Count; i++)
            {
                // Removal waits until after the loop so the list is not changed mid-iteration.
                // RemoveAction disposes each action, which returns an UpdateableAction to the
                // pool.
                RemoveAction(_finishedActions[i]);
            }
            _finishedActions.Clear();

            ProcessingAction = false;
        }

        /// <summary>
        /// Returns the frame delta according to the TimeStyle
        /// </summary>
        /// <returns></returns>
		float GetTimeDelta()
		{
			float delta = 0;
			// Limited caps a slow frame: a 0.05 s frame with the default threshold yields about
			// 0.0167 s. Fixed ignores real time entirely.
			switch (TimeStyle)
			{
				case ChronoStyle.Unlimited:
		            delta = Time.deltaTime;
		            break;
		        
                case ChronoStyle.Limited:
		        	// the delta is capped at the threshold
		            delta = Math.Min(Time.deltaTime, TimeThreshold);
		            break;
		        
                case ChronoStyle.Fixed:
		            delta = TimeThreshold;
		            break;
		    }
		    return delta;
		}

        #region External API


        /// <summary>
        /// Execute on the next frame
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        static public UpdateableAction ExecuteNextFrame(Action action)
        {
            // Count 1 with cycle 0 runs on the first processing pass that reaches it, then removes
            // itself. The returned handle can be passed to RemoveAction to cancel.
            UpdateableAction wue = UpdateableAction.Create(action, 1, 0f);
            AddAction(wue);
            return wue;
        }
                  
     	/// <summary>
		/// Executes the delayed Action from a MonoBehavior
		/// </summary>
		static public UpdateableAction ExecuteDelayed(Action action, float delayTimeSec)
		{
            UpdateableAction wue = UpdateableAction.Create(action, 1, delayTimeSec);
            AddAction(wue);      
            return wue;
		}
		
		/// <summary>
		/// Repeates an action every cycle until an object is removed. Action is added to a queue
		/// and might wait for a few seconds depending on how many other actions are queued. The
		/// total delay is : queue wait + expection time.
		/// </summary>
		static public UpdateableAction ExecuteUntilRemoved(Action action)
		{
            UpdateableAction wue = UpdateableAction.Create(action, UpdateableAction.UPDATE_UNTIL_CANCELLED, 0f);
            AddAction(wue);
            return wue;
		}

		
		/// <summary>
		/// Repeates an until the execution count has been met.Action is added to a queue
		/// and might wait for a few seconds depending on how many other actions are queued. The
		/// total delay is : queue wait + expection time.
		/// </summary>
        static public UpdateableAction ExecuteCyclic(Action action, int executionCount, float cycleTimeSec)
		{
            UpdateableAction wue = UpdateableAction.Create(action, executionCount, cycleTimeSec);
            AddAction(wue);
            return wue;
		}

		/// <summary>
		/// Repeates an action every cycle time until the object is removed.
		/// </summary>
        static public UpdateableAction ExecuteCyclicUntilRemoved(Action action, float cycleTimeSec)
		{
			UpdateableAction	wue=  UpdateableAction.Create(action, UpdateableAction.UPDATE_UNTIL_CANCELLED, cycleTimeSec);
			AddAction(wue);
			return wue;
		}

        /// <summary>
        /// The list is chosen from IsLateUpdate at add time. If that flag changes afterwards,
        /// RemoveAction searches the other list and does nothing.
        /// </summary>
        static public void AddAction(IUpdateable action)
        {
            if (action.IsLateUpdate)
            {
                _lateActions.Add(action);
            }
            else
            {
                _actions.Add(action);
            }
        }

		/// <summary>
		/// Disposal happens only when the action was found, so removing the same action twice has
		/// no further effect.
		/// </summary>
		static public void RemoveAction(IUpdateable action)
		{
            if (action.IsLateUpdate)
            {
                if (_lateActions.Remove(action))
                {
                    action.Enabled = false;
                    action.Dispose();
                }
            }
            else
            {
                if (_actions.Remove(action))
                {
                    action.Enabled = false;
                    action.Dispose();
                }
            }
		}
        #endregion
    }
}

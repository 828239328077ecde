/*
 * Timed callbacks that the Updater steps each frame. BaseUpdatableAction keeps the countdown:
 * InternalUpdate adds the frame delta, runs Execute once a full cycle has built up, and returns
 * true after the last counted run, after which the Updater removes and disposes the action. The
 * parameterless UpdateableAction recycles instances through a static pool, while the one and two
 * parameter variants always allocate.
 */
using System;
using System.Collections.Generic;

namespace Quavinix
{
    /// <summary>
    /// Base for the actions run by the Updater. Counts down executions and waits a cycle time between them.
    /// </summary>
    public abstract class BaseUpdatableAction<T> : DisposableObject, IUpdateable, IDisposable
    {
        /// <summary>
        /// A count with this value makes InternalUpdate never report completion, so the action runs
        /// until it is removed.
        /// </summary>
        public const int UPDATE_UNTIL_CANCELLED = -1;

        protected T _action;
        protected int _count;
        protected float _cycleTimeSec;
        protected float _accumulatorSec;

        protected BaseUpdatableAction(T action, int count, float cycleTimeSec, bool isLateUpdate = false)
        {
            Populate(action, count, cycleTimeSec, isLateUpdate);
        }

        public bool Enabled { get; set; }

        public bool IsLateUpdate { get; set; }

        protected abstract void Execute();

        public void Populate(T action, int count, float cycleTimeSec, bool isLateUpdate)
        {
            _action = action;
            _count = count;
            _cycleTimeSec = cycleTimeSec;
            // Populate also serves pooled reuse, so it resets the accumulator and re-enables,
            // leaving no time over from the previous use.
            _accumulatorSec = 0f;
            Enabled = true;
            IsLateUpdate = isLateUpdate;
        }

        /// <summary>
        /// Makes the action run on the next update
        /// </summary>
        public void Rush()
        {
            // Just over one cycle, so the next enabled InternalUpdate runs Execute whatever delta
            // it gets, even zero.
            _accumulatorSec = _cycleTimeSec + 0.001f;
        }

        /// <summary>
        /// Returns true once the action has run its last execution
        /// </summary>
        public bool InternalUpdate(float deltaSec)
        {
            // While disabled no time builds up, so the countdown pauses rather than skipping
            // ahead.
            if (!Enabled)
            {
                return false;
            }

            _accumulatorSec += deltaSec;
            // With a cycle of 0 every update runs. With a cycle of 0.5 and deltas of 0.2, the run
            // happens on the third update at 0.6, and 0.1 carries over.
            if (_accumulatorSec < _cycleTimeSec)
            {
                return false;
            }

            _accumulatorSec -= _cycleTimeSec;
            // There is at most one run per call; a large delta leaves several cycles in the
            // accumulator, which then run one per following update.
            Execute();

            if (_count == UPDATE_UNTIL_CANCELLED)
            {
                return false;
            }

            // With a count of 3, the third run brings it to 0 and returns true.
            _count--;
            return _count == 0;
        }

        protected override void CustomDispose()
        {
        }
    }

    /// <summary>
    /// Parameterless action, recycled through a small pool
    /// </summary>
    public class UpdateableAction : BaseUpdatableAction<Action>
    {
        private const int STARTING_CAPACITY = 4;
        private const int MAX_CAPACITY = 32;
        private static Stack<UpdateableAction> _pool = new Stack<UpdateableAction>(STARTING_CAPACITY);

        protected UpdateableAction(Action action, int executionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, executionCount, cycleTime, isLateUpdate)
        {
        }

        public static UpdateableAction Create(Action action, int executionCount, float cycleTime, bool isLateUpdate = false)
        {
            // Updater sets ProcessingAction while it steps its lists, and during that window a
            // fresh instance is made instead of popping the pool.
            if (_pool.Count > 0 && !Updater.ProcessingAction)
            {
                UpdateableAction pooled = _pool.Pop();
                pooled.Populate(action, executionCount, cycleTime, isLateUpdate);
                return pooled;
            }
            return new UpdateableAction(action, executionCount, cycleTime, isLateUpdate);
        }

        protected override void CustomDispose()
        {
            // The pool holds at most 32, and instances disposed beyond that are left for the
            // garbage collector; STARTING_CAPACITY only sizes the initial stack.
            if (_pool.Count < MAX_CAPACITY)
            {
                _pool.Push(this);
            }
        }

        protected override void Execute()
        {
            if (_action != null)
            {
                _action();
            }
        }
    }

    /// <summary>
    /// Action taking one parameter
    /// </summary>
    public class UpdatableAction1<P1> : BaseUpdatableAction<Action<P1>>
    {
        protected P1 _param1;

        protected UpdatableAction1(Action<P1> action, P1 param, int executionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, executionCount, cycleTime, isLateUpdate)
        {
            _param1 = param;
        }

        public static UpdatableAction1<P1> Create(Action<P1> action, P1 param, int executionCount, float cycleTime, bool isLateUpdate = false)
        {
            return new UpdatableAction1<P1>(action, param, executionCount, cycleTime, isLateUpdate);
        }

        protected override void Execute()
        {
            _action(_param1);
        }
    }

    /// <summary>
    /// Action taking two parameters
    /// </summary>
    public class UpdatableAction2<P1, P2> : BaseUpdatableAction<Action<P1, P2>>
    {
        protected P1 _param1;
        protected P2 _param2;

        protected UpdatableAction2(Action<P1, P2> action, P1 p1, P2 p2, int executionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, executionCount, cycleTime, isLateUpdate)
        {
            _param1 = p1;
            _param2 = p2;
        }

        public static UpdatableAction2<P1, P2> Create(Action<P1, P2> action, P1 param1, P2 param2, int executionCount, float cycleTime, bool isLateUpdate = false)
        {
            return new UpdatableAction2<P1, P2>(action, param1, param2, executionCount, cycleTime, isLateUpdate);
        }

        protected override void Execute()
        {
            _action(_param1, _param2);
        }
    }
}

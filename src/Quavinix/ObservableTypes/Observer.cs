using System;

namespace Quavinix
{
	/// <summary>
	/// Attaches one handler to one ObservableValue at a time. The subscription is dropped by Clear,
	/// by Set, or by finalization.
	/// </summary>
	public class ValueObserver<T> where T : struct
	{
        /// <summary>
        /// Default constructor. Must call Set() before using.
        /// </summary>
        public ValueObserver() { }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public ValueObserver(ObservableValue<T> observed, Action<T, T> changeHandler, bool triggerHandler = true)
        {
            Set(observed, changeHandler, triggerHandler);
        }

        /// <summary>
        /// Sets observed Value and Handler. Must call before using.
        /// </summary>
        public void Set(ObservableValue<T> observed, Action<T, T> changeHandler, bool triggerHandler = true)
        {
            // Drops any previous subscription first, so calling Set twice never leaves two
            // handlers attached.
            Clear();
            _observed = observed;
            _changeHandler = changeHandler;
            // observed must not be null; it is dereferenced here.
            _observed.ChangedEvent += OnChange;
            // The handler runs once at once with the current value as both new and old, so it can
            // initialise from the present state.
            if (triggerHandler)
                OnChange(_observed.Value, _observed.Value);
        }

        /// <summary>
        /// Clears Observed Value and Handler.
        /// </summary>
        public void Clear()
        {
            if (_observed != null)
            {
                _observed.ChangedEvent -= OnChange;
                _observed = null;
                _changeHandler = null;
            }
        }

        // PROTECTED AND PRIVATE

        protected ObservableValue<T> _observed;
        protected Action<T, T> _changeHandler;

        //
        protected void OnChange(T newValue, T oldValue )
        {
            if (_changeHandler != null)
                _changeHandler(newValue, oldValue);
        }

        //
        ~ValueObserver()
        {
            Clear();
        }

        //
        // convenience method: converts from "ValueObserver<T>" to <T>
        //
        public static implicit operator T(ValueObserver<T> x)
        {
            // Returns default(T) before Set or after Clear.
            if (x._observed == null)
                return default(T);
            return x._observed.Value;
        }
    }
}

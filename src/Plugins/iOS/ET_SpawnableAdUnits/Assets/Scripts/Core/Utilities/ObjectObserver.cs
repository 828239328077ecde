/*
 * Relays an ObservableObject's two events to handler delegates supplied by the caller. Set
 * subscribes OnChange and OnContentChange to those events, and Clear removes them again. Each
 * handler is called only when it is not null. The implicit conversion lets the observer stand in
 * for the observed target.
 */
using System;

namespace Quavinix
{
    public class ObjectObserver<T> where T : class
    {
        protected ObservableObject<T> _observed;
        protected Action<T, T> _changeHandler;
        protected Action<T> _contentChangedHandler;

        public ObjectObserver() {}

        public ObjectObserver(ObservableObject<T> observed, Action<T, T> changeHandler, Action<T> contentChangeHandler = null, bool triggerHandler = true)
        {
            Set(observed, changeHandler, contentChangeHandler, triggerHandler);
        }

        ~ObjectObserver()
        {
            Clear();
        }

        public void Set(ObservableObject<T> observed, Action<T, T> changeHandler, Action<T> contentChangeHandler = null, bool triggerHandler = true)
        {
            // Clearing first drops any earlier subscription, so calling Set a second time does not
            // leave the old object still calling into this observer. A null observed throws when
            // the event is subscribed below.
            Clear();
            _observed = observed;
            _changeHandler = changeHandler;
            _contentChangedHandler = contentChangeHandler;

            _observed.ChangedEvent += OnChange;
            _observed.ContentChangedEvent += OnContentChange;

            if (triggerHandler)
            {
                // For the initial call the current target is passed as both the new value and the
                // old value.
                OnChange(_observed.target, _observed.target);
            }
        }

        public void Clear()
        {
            // Clear does nothing when no object is set, so calling it twice, or from the finalizer
            // after a manual Clear, is harmless.
            if (_observed != null)
            {
                _observed.ChangedEvent -= OnChange;
                _observed.ContentChangedEvent -= OnContentChange;
                _observed = null;
                _changeHandler = null;
                _contentChangedHandler = null;
            }
        }

        protected void OnChange(T newValue, T oldValue)
        {
            if (_changeHandler != null) _changeHandler(newValue, oldValue);
        }

        protected void OnContentChange(T content)
        {
            if (_contentChangedHandler != null) _contentChangedHandler(content);
        }

        public static implicit operator T(ObjectObserver<T> x)
        {
            // Converting an observer that has not been set, or has been cleared, yields null
            // instead of throwing.
            if (x._observed == null) return null;
            return x._observed.target;
        }
    }
}

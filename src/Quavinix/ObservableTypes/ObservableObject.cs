using System;

namespace Quavinix
{
    /// <summary>
    /// Base class representing an untyped observable object. Notifies on change event.
    /// Untyped, so it has no "internal" logic (ie. EasingController has a bunch of logic
    /// that isn't dependent on "value").
    /// </summary>
	public class ObservableObject<T> where T : class
    {
        // PUBLIC

		// EVENTS

        /// <summary>
        /// Invoked when target changes. Args = (new Target,old Target)
        /// </summary>
        public event Action<T, T> ChangedEvent;
        /// <summary>
        /// Raised only by ContentChanged, for changes inside the same target that the reference
        /// check in the target setter cannot detect.
        /// </summary>
        public event Action<T> ContentChangedEvent;

		// CONSTRUCTORS

		public ObservableObject()
        {
            _target = null;
        }

        public ObservableObject( T value )
        {
            _target = value;
        }

		// PROPERTIES

        public T target
        {
            get { return _target; }
            set
            {
                // In this generic context == is reference equality, so assigning an equal but
                // distinct object still notifies.
                if( _target == value )
                    return;
                ChangeValue(value);
            }
        }

		// METHODS

        /// <summary>
        /// Manually change value 
        /// </summary>
        public void ChangeValue( T value )
        {
            // Skips the equality check, so observers are notified even when the same reference is
            // passed.
            T oldTarget = _target;
            _target = value;
            if (ChangedEvent != null)
                ChangedEvent( _target , oldTarget );
        }

        public void ContentChanged ( )
        {
            if (ContentChangedEvent != null)
                ContentChangedEvent(_target);
        }

		// CAST OPERATOR

        public static implicit operator T(ObservableObject<T> x)
        {
            // Throws NullReferenceException when x itself is null.
            return x.target;
        }

        //PROTECTED

        protected T _target;
    }
}

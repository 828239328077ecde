using System;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// Base class representing an observable value. Notifies on change event.
    /// </summary>
	public class ObservableValue<T> : IObservable where T : struct
    {
        // PUBLIC

		// EVENTS

        /// <summary>
        /// Invoked when value changes. Args = (new Value,old Value)
        /// </summary>
        public event Action<T, T> ChangedEvent;

        // PROPERTIES

        // public

        // EXTENSIONS

        public bool HasObservers { get { return ChangedEvent != null; } } 

        /// <summary>
        /// So far, used for debug purposes. Name of stubscribers (probably Views) are displayed in "Debug.LogObserver()"
        /// </summary>
        public Delegate[] GetSubscribers { get { return ChangedEvent == null ? null : ChangedEvent.GetInvocationList(); } }

        /// <summary>
        /// Value property that requires less code to check for null and use.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                // Compared with T.Equals, so an equal value raises nothing. For double,
                // NaN.Equals(NaN) is true, so NaN replacing NaN is suppressed too.
                if (_value.Equals(value))
                    return;
                ChangeValue(value);
            }
        }

		// CONSTRUCTORS

		public ObservableValue()
        {
            _value = default(T);
        }

        public ObservableValue( T value )
        {
            _value = value;
        }

        // METHODS

        /// <summary>
        /// Manually change value 
        /// </summary>
        public void ChangeValue( T value )
        {
            // The old value is captured before the overwrite so handlers receive (new, old).
            T oldValue = _value;
            _value = value;
            // Observers run synchronously inside the setter. A handler that assigns Value again
            // re-enters this method before the first call returns.
            if(HasObservers)
                ChangedEvent ( _value , oldValue );      // call observers
        }

        /// <summary>
        /// With other classes inheriting ObservableValue, we can't use the overloaded equal operator (apparently)... 
        /// because in the case of testing for null, we find that the >operator< will match to the First recognized
        /// overloaded equal operator... "TextTimerProxy.text" uses the base "ObservableString". 
        /// 
        /// Here Are some TIC-TAC-TOES:
        /// "proxy.text == null" will be different from "((ObservableObject<string>)proxy.text) == null"...  Casting,
        /// overloaded operators... yeah, it's confusing...  
        /// 
        /// Instead use "ReferenceEqualis which is:
        /// "(proxy.text).ReferenceEquals==null" -> true == true, and 
        /// "((ObservableObject<string>)proxy.text)..ReferenceEquals==null -> true == true... 
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool ReferenceEquals ( ObservableValue<T> target )
        {
            // object.ReferenceEquals tests if "two objects target" point to the same memory
            return object.ReferenceEquals( this , target );
        }

        /// <summary>
        /// Cast Operator for transparent access to the value property
        /// </summary>
        public static implicit operator T(ObservableValue<T> x)
        {
            // Throws NullReferenceException when x itself is null.
            return x.Value;
        }

        //
        // equality...
        //

        /// <summary>
        /// ISSUE: So, the whole observableValue concept wasn't really developed for use in 
        /// Equality operations...  Easer to go ==> x.Value == y.Value... 
        /// NOTE: Not Tested!
        /// ADDED: Now, we can use with ReferenceEquals when we don't want to do a value test,
        /// just some good old memory test... 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator == ( ObservableValue<T> x , T y )
        {
            // Compares the current Value with y through T.Equals. Throws when x is null.
            return x.Value.Equals(y);
        }
        public static bool operator != ( ObservableValue<T> x , T y )
        {
            return !( x == y );
        }

        // overriding object.Equals as requested in compiler warnings CS0660 and CS0661

        public override bool Equals(object obj)
        {
            if ( obj == null )
                return false;
            // A boxed value goes to T.Equals(object), which requires the same type. A boxed int 5
            // is not equal to a double Value of 5.0.
            if ( obj.GetType().IsValueType )
            {
                ValueType ovt = (ValueType)obj;
                return Value.Equals( ovt );
            }
            else
            {
                // Another ObservableValue<T> is equal when its current Value is equal, whatever
                // the instance.
                ObservableValue<T> o = obj as ObservableValue<T>;
                return o!= null &&  Value.Equals( o.Value );
            }
        }

        public override int GetHashCode()
        {
            // Follows the current Value to stay consistent with Equals, so the hash changes
            // whenever Value changes.
            return Value.GetHashCode();
        }

        // PROTECTED

        protected T _value;
    }
}

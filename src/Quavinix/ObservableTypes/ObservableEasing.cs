using System;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// Basic easing class. Takes source value, target value, and easing type
    /// to determine transformation ease over time duration. Value is of type double.
    /// Envelope includes all inputs and access to Curve used for easing. Utilizes 
    /// ObservableValue for value-change-event. Exposes API for animation and change.
    /// </summary>
    public class ObservableEasing : ObservableValue<double>
    {
        // PUBLIC

        /// <summary>
        /// Use constructor default when setting new Easing target over time...
        /// </summary>
        public const double USE_DEFAULT_DURATION = -1d;

        //

        public event Action<ObservableEasing> EasingInterruptedEvent;
        public event Action<ObservableEasing> EasingCompleteEvent;

        // CONSTRUCTOR

        /// <summary>
        /// Private since all API uses static constructors. Note Envelope is set to startValue, endValue & Default Duration.
        /// These params will change when using "SetNewEasingTarget".
        /// </summary>
        private ObservableEasing(EasingUtil.Type type, double startValue, double endValue, double defaultDuration)
        {
            // Envelope holds start, end and duration. SetNewEasingTarget and Reset rewrite its
            // fields in place and never replace the Envelope.
            Envelope = new EasingUtil.Envelope(type, startValue, endValue, defaultDuration);
            CurrentTime = 0d;
            // Kept apart from Envelope.Duration, which each new target overwrites.
            // USE_DEFAULT_DURATION falls back to this value.
            DefaultDuration = defaultDuration; // set Explicitly for setting Envelope.Duration in "SetNewEasingTarget"
            IsEasing = false;     // start static (user pending call "StartEasing")
            // Value starts at startValue. Nothing can be subscribed yet inside the constructor, so
            // no handler sees this change.
            ChangeValue(startValue);
        }

        // PROPERTIES

        public EasingUtil.Envelope Envelope { get; private set; }       // start, end values, duration, type( enum/class-ref)
        public double CurrentTime { get; private set; }       // time start at envelope start
        public double DefaultDuration { get; private set; }       // set by constructor... important for accumulative easing...
        public bool IsEasing { get; private set; }       // internal flag to notify easing in process

        // PRIVATE STATIC

        /// <summary>
        /// Creates an empty accumlative easement... waiting for other SetNewEasingTarget(),
        /// which accumulate to the current target (at that point in time)... 
        /// </summary>
        static private ObservableEasing CreateAccumulatorEasement(EasingUtil.Type type, double startValue, double defaultDuration)
        {
            // Start and end are equal, so the instance holds startValue until the first
            // SetNewEasingTarget eases away from it.
            ObservableEasing instance = new ObservableEasing(type, startValue, startValue, defaultDuration);
            return instance; // if "startImmediately", user should call "StartEasing()" to register Updater delegate...
        }

        // PUBLIC STATIC

        /// <summary>
        /// Creates an instance that can interpolate from startValue to endValue over the duration. Note, this is a one-off easement ONLY...
        /// </summary>
        /// <param name="startImmediately">If startImmediately is true then startEasing() is called</param>
        /// <returns></returns>
        public static ObservableEasing CreateOneOffEasement(EasingUtil.Type type, double startValue, double endValue, double duration, bool startImmediately = false)
        {
            // Unless startImmediately is set, Value stays at startValue until StartEasing is
            // called.
            ObservableEasing instance = new ObservableEasing(type, startValue, endValue, duration);
            if (startImmediately)
                instance.StartEasing();
            return instance;
        }

        /// <summary>
        /// User call to set new endValue over duration, and to start easing. Interrupts current easing, 
        /// and reinitializes, and starts again...
        /// </summary>
        public void SetNewEasingTarget(double endValue, double duration = USE_DEFAULT_DURATION, bool startImmediately = true)
        {
            // interrupt, if we are already easing...
            if (IsEasing)
            {
                // Raised before any envelope field changes, so handlers still see the interrupted
                // target.
                if (EasingInterruptedEvent != null)
                    EasingInterruptedEvent(this);       // probably for management sake (test reference equal?)
                StopEasing();
            }

            // The next leg starts from the previous target, not from the current Value. After
            // easing from 0 toward 10 is interrupted at 4, the new leg still starts at 10.
            Envelope.StartValue = Envelope.EndValue;    // save it for next easement...
            CurrentTime = 0;       // reset Value
            Envelope.EndValue = endValue;   // set it... 
            // Compared by exact equality with -1, so any other negative duration is stored as
            // given.
            Envelope.Duration = duration == USE_DEFAULT_DURATION ? DefaultDuration : duration;   // set it only when set...

            //
            if (startImmediately)
                StartEasing();
        }

        /// <summary>
        /// Starts the Envelope with a new Curve instance, and sets IsEasing = true
        /// </summary>
        public void StartEasing()
        {
            // interrupt, if we are already easing...
            if (IsEasing)
            {
                if (EasingInterruptedEvent != null)
                    EasingInterruptedEvent(this);       // probably for management sake (test reference equal?)
                StopEasing();
            }
            // start...
            IsEasing = true;
        }
        /// <summary>
        /// Instantly commits the ObservableEasing variable to the endValue, stops the easing
        /// invokes easing complete event if assigned
        /// </summary>
        public void Bang()
        {
            // Does nothing unless easing is in progress, so a stopped or never-started instance
            // keeps its value and raises no event.
            if (!IsEasing)
            {
                return;
            }
            StopEasing();
            // Commits EndValue to Value, which raises ChangedEvent, and makes EndValue the start
            // of the next leg.
            Reset();
            if (EasingCompleteEvent != null)
                EasingCompleteEvent(null);
        }

        //

        private void Reset()
        {
            Envelope.StartValue = Envelope.EndValue;    // save it for next easement...
            CurrentTime = 0;       // reset Value
            // ChangeValue notifies even when Value already equals EndValue.
            ChangeValue(Envelope.EndValue);
        }

        /// <summary>
        /// Internal method for cleanup, and graceful exit...
        /// </summary>
        private void StopEasing()
        {
        }
    }
}

using System;

namespace Quavinix
{
    public static class EasingUtil
    {
        public enum Type
        {
            Linear,
            InOutQuad
        }

        /// <summary>
        /// Eases from StartValue to EndValue over Duration; Process(time) gives the value at that time
        /// (held at EndValue once the duration has passed).
        /// </summary>
        public class Envelope
        {
            public Type Type;
            public double StartValue;
            public double EndValue;
            public double Duration;

            public Envelope(Type type, double startValue, double endValue, double duration)
            {
                Type = type;
                StartValue = startValue;
                EndValue = endValue;
                Duration = duration;
            }

            public double Process(double time)
            {
                double t = Duration > 0 ? Math.Max(0, Math.Min(1, time / Duration)) : 1;
                return StartValue + (EndValue - StartValue) * Ease(Type, t);
            }
        }

        /// <summary>
        /// Eased progress for t in [0, 1]: 0 at the start, 1 at the end.
        /// </summary>
        public static double Ease(Type type, double t)
        {
            switch (type)
            {
                case Type.InOutQuad: return t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2;
                default: return t;
            }
        }
    }
}

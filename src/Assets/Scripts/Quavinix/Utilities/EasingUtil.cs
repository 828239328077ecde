using System;

namespace Quavinix
{
    public static class EasingUtil
    {
        public enum Type
        {
            Linear,
            InQuad, OutQuad, InOutQuad,
            InCubic, OutCubic, InOutCubic,
            InQuart, OutQuart, InOutQuart,
            InSine, OutSine, InOutSine,
            InExpo, OutExpo, InOutExpo,
            InBack, OutBack, InOutBack,
            InBounce, OutBounce, InOutBounce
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
                case Type.InQuad: return t * t;
                case Type.OutQuad: return 1 - (1 - t) * (1 - t);
                case Type.InOutQuad: return t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2;
                case Type.InCubic: return t * t * t;
                case Type.OutCubic: return 1 - Math.Pow(1 - t, 3);
                case Type.InOutCubic: return t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2;
                case Type.InQuart: return Math.Pow(t, 4);
                case Type.OutQuart: return 1 - Math.Pow(1 - t, 4);
                case Type.InOutQuart: return t < 0.5 ? 8 * Math.Pow(t, 4) : 1 - Math.Pow(-2 * t + 2, 4) / 2;
                case Type.InSine: return 1 - Math.Cos(t * Math.PI / 2);
                case Type.OutSine: return Math.Sin(t * Math.PI / 2);
                case Type.InOutSine: return -(Math.Cos(Math.PI * t) - 1) / 2;
                case Type.InExpo: return t == 0 ? 0 : Math.Pow(2, 10 * t - 10);
                case Type.OutExpo: return t == 1 ? 1 : 1 - Math.Pow(2, -10 * t);
                case Type.InOutExpo:
                    if (t == 0 || t == 1) return t;
                    return t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
                case Type.InBack: return BACK_C3 * t * t * t - BACK_C1 * t * t;
                case Type.OutBack: return 1 + BACK_C3 * Math.Pow(t - 1, 3) + BACK_C1 * Math.Pow(t - 1, 2);
                case Type.InOutBack:
                    return t < 0.5
                        ? (Math.Pow(2 * t, 2) * ((BACK_C2 + 1) * 2 * t - BACK_C2)) / 2
                        : (Math.Pow(2 * t - 2, 2) * ((BACK_C2 + 1) * (t * 2 - 2) + BACK_C2) + 2) / 2;
                case Type.InBounce: return 1 - OutBounce(1 - t);
                case Type.OutBounce: return OutBounce(t);
                case Type.InOutBounce: return t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                default: return t;
            }
        }

        private static double OutBounce(double t)
        {
            const double n1 = 7.5625;
            const double d1 = 2.75;
            if (t < 1 / d1) return n1 * t * t;
            if (t < 2 / d1) { t -= 1.5 / d1; return n1 * t * t + 0.75; }
            if (t < 2.5 / d1) { t -= 2.25 / d1; return n1 * t * t + 0.9375; }
            t -= 2.625 / d1;
            return n1 * t * t + 0.984375;
        }

        private const double BACK_C1 = 1.70158;
        private const double BACK_C2 = BACK_C1 * 1.525;
        private const double BACK_C3 = BACK_C1 + 1;
    }
}

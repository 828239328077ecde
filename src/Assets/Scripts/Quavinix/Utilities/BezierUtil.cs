/*
 * Evaluates a cubic Bezier curve whose parameter comes from an easing envelope, so points along
 * the curve follow the chosen easing over time.
 */
using System;
using UnityEngine;

namespace Quavinix
{
    public static class BezierUtil
    {
        [Serializable]
        public class BezierEnvelope
        {
            public Vector3 P0;
            public Vector3 P1;
            public Vector3 P2;
            public Vector3 P3;

            
            private EasingUtil.Envelope Easing;

            public BezierEnvelope(EasingUtil.Type type, double duration, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
            {
                Easing = new EasingUtil.Envelope(type, 0, 1, duration);
                P0 = p0;
                P1 = p1;
                P2 = p2;
                P3 = p3;
            }

            public Vector3 Process(double time)
            {
                // The envelope output is used as t in the Bernstein form; at t = 0.5 the weights
                // are 0.125, 0.375, 0.375 and 0.125, and t = 0 or 1 gives P0 or P3.
                float t = (float)Easing.Process(time);
                float tsq = t * t;
                float omt = 1.0f - t;
                float omtsq = omt * omt;
                float omtcu = omtsq * omt;
                float tcu = tsq * t;

                Vector3 result = omtcu * P0;
                result += 3.0f * omtsq * t * P1;
                result += 3.0f * omt * tsq * P2;
                result += tcu * P3;
                return result;
            }
        }
    }
}

/*
 * Static helpers shared across the program: one reusable StringBuilder, a Unix-time clock, generic
 * delegate signatures for cloning, factories and unique naming, and enums for editor server and
 * bundle settings and for numeric comparisons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace Quavinix
{
    public static class Core
    {
        private static StringBuilder _sharedStringBuilder = new StringBuilder(512, 1024);
        /// <summary>
        /// Clears and returns the same builder on every call, so text held by an earlier caller is
        /// lost as soon as anyone calls it again; its maximum capacity is 1024 characters, and
        /// appending past that throws ArgumentOutOfRangeException.
        /// </summary>
        public static StringBuilder SharedStringBuilder(string content = null)
        {
            _sharedStringBuilder.Length = 0;
            if (content != null)
            {
                _sharedStringBuilder.Append(content);
            }
            return _sharedStringBuilder;
        }

        public static int EpochTime()
        {
            var Jan1st1970 = new DateTime(1970, 1, 1);
            var currentTime = DateTime.UtcNow;
            TimeSpan span = currentTime - Jan1st1970;
            // The cast truncates toward zero, so 90.9 elapsed seconds returns 90.
            return (int)span.TotalSeconds;
        }

        #region [Delegates]
        public delegate T CloneFunction<T>(T target);
        public delegate T FactoryFunction<T>();
        public delegate string UniqueNamingFunction<T>(List<T> list);
        #endregion

        #region [Enums]
        public enum EditorServerConfig
        {
            Local,
            Dev,
            QA,
            Staging,
            Production,
        }

        public enum EditorBundleConfig
        {
            Local,
            Simulated,
            Server,
        }
        
        // Equals, Not Equals, Greater, Lower, Between in Inclusive / Exclusive
        public enum NumericComparison
        {
            Equal,
            NotEqual,
            Greater,
            GreaterOrEqual,
            Lesser,
            LesserOrEqual,
            BetweenInclusive,
            BetweenExclusive,
        }
        #endregion
    }
}

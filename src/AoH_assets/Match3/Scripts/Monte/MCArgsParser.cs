/*
 * Looks up options in a flat array of command-line style arguments, where a value directly follows
 * its name. GetArgParam returns that value, and ArgExists only checks that the name appears.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame.Monte
{
    public static class ArgsParser
    {
        /// <summary>
        /// Returns the element right after the first exact match of argName. If nothing matches, it
        /// throws a plain Exception by default, or returns null when throwIfNotFound is false.
        /// </summary>
        public static string GetArgParam(string[] args, string argName, bool throwIfNotFound = true)
        {
            // The loop stops one short of the end, so a name in the last position has no value and
            // counts as not found. For example, {"-board", "B1", "-seed"} with "-seed" throws or
            // gives null.
            for (int i = 0; i < args.Length - 1; ++i)
            {
                if (args[i] == argName)
                {
                    return args[i + 1];
                }
            }

            if (throwIfNotFound)
            {
                throw new Exception("MCArgsParser.getArg: " + argName + " not found.");
            }
            
            return null;
        }

        public static bool ArgExists(string[] args, string argName)
        {
            // Unlike GetArgParam, this scans every element, so a trailing name with no value still
            // counts as present.
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == argName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

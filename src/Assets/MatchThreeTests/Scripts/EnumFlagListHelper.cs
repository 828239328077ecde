using System;
using System.Collections.Generic;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Turns a list of flag names (as the models hold them) into the OR of those flags of the enum T.
    /// </summary>
    public class EnumFlagListHelper<T> where T : struct, Enum
    {
        public EnumFlagListHelper()
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                _values[value.ToString()] = Convert.ToInt32(value);
            }
        }

        public int FromStringList(List<string> names)
        {
            int flags = 0;
            for (int i = 0; i < names.Count; i++)
            {
                flags |= _values[names[i]];
            }
            return flags;
        }

        private Dictionary<string, int> _values = new Dictionary<string, int>();
    }
}

/*
 * Subclasses DataManager without adding or overriding any behavior.
 */
using Quavinix;

namespace Quavinix
{
    public class HugoDataManager : DataManager
    {        
        public HugoDataManager() : base() {}
    }
}

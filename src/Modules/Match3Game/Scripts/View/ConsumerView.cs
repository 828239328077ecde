using UnityEngine;
using UnityEngine.UI;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Manages the view for a consumer cell.
    /// </summary>
    public class ConsumerView : BaseCellView
    {
        /// <summary>
        /// Consumer cells need no setup or cleanup beyond the base class.
        /// </summary>
        protected override void InternalDispose() { }
        protected override void InternalFactoryInitialize() { }
    }
}

/*
 * Cell view with no extra state; its dispose and initialize hooks do nothing.
 */
using Quavinix.MatchThreeGame;

namespace Quavinix.MatchThreeGame
{
    public class ExportView : BaseCellView
    {
        public ExportView() { }

        protected override void InternalDispose() { }
        protected override void InternalFactoryInitialize() { }
    }
}

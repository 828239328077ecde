/*
 * Cell view with no extra state; its dispose and initialize hooks do nothing.
 */
using Quavinix.MatchThreeGame;

namespace Quavinix.MatchThreeGame
{
    public class ImportView : BaseCellView
    {
        public ImportView() { }

        protected override void InternalDispose() { }
        protected override void InternalFactoryInitialize() { }
    }
}

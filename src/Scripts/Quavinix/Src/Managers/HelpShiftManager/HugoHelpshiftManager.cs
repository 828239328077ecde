namespace Quavinix
{
    public class HugoHelpshiftManager : HelpshiftManager
    {
        /// <summary>
        /// Metadata update is overridden to do nothing for this game.
        /// </summary>
        protected override void Internal_UpdateMetaData() { /* Not required for Hugo */ }
    }
}

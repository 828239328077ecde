namespace Quavinix
{
    /// <summary>
    /// The game's Helpshift (customer support) manager. The Helpshift SDK it wraps is not part of this build:
    /// it logs the user data it is given; the game adds its own meta data in Internal_UpdateMetaData.
    /// </summary>
    public class HelpshiftManager : BaseManager<HelpshiftManager>
    {
        public static void Initialize()
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Helpshift] no Helpshift SDK: support data is only logged");
            Instance.Internal_UpdateMetaData();
        }

        public void SetUserData(string userId, string userName, string userEmail)
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, string.Format("[Helpshift] user {0} ({1}, {2})", userId, userName, userEmail));

            Internal_UpdateMetaData();
        }

        protected virtual void Internal_UpdateMetaData()
        {
        }
    }
}

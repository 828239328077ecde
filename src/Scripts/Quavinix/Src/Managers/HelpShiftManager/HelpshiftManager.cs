namespace Quavinix
{
    /// <summary>
    /// The game's Helpshift (customer support) manager. The Helpshift SDK it wraps is not part of this build:
    /// it keeps the user data it is given and logs it; the game adds its own meta data in Internal_UpdateMetaData.
    /// </summary>
    public class HelpshiftManager : BaseManager<HelpshiftManager>
    {
        protected string _userId = string.Empty;
        protected string _userName = string.Empty;
        protected string _userEmail = string.Empty;

        public static void Initialize()
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Helpshift] no Helpshift SDK: support data is only logged");
            Instance.Internal_UpdateMetaData();
        }

        public void SetUserData(string userId, string userName, string userEmail)
        {
            _userId = userId;
            _userName = userName;
            _userEmail = userEmail;
            Log.Show(Log.QUAVINIX_APP_CHANNEL, string.Format("[Helpshift] user {0} ({1}, {2})", userId, userName, userEmail));

            Internal_UpdateMetaData();
        }

        protected virtual void Internal_UpdateMetaData()
        {
        }
    }
}

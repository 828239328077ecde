/*
 * Defines the save data exchange with the user-data endpoint and the handler that loads a returned
 * player model locally. The handler round-trips the typed model through JSON into
 * PlayerDataManager, saves it locally and passes the player's id, name and email to
 * HelpshiftManager.
 */
using Quavinix;

public class UserDataEndpoint
{
    public UserDataEndpoint() { }

    #region Request
    public class Request
    {
        /// <summary>
        /// Typed as object, so any serializable value can be sent as the save payload.
        /// </summary>
        public object data;
    }
    #endregion

    #region Response
    public class Response : GenericResponse
    {
        public HugoPlayerModel data;

        public override string ToString()
        {
            string result = base.ToString();

            return string.Format("{0}, data: {1}",
            result,
            this.data);
        }
    }
    #endregion

    public class UserDataPayloadHandler : IEndpointPayloadHandler
    {
        private PlayerDataManager _playerDataManager;

        public UserDataPayloadHandler(PlayerDataManager argPlayerDataManager)
        {
            _playerDataManager = argPlayerDataManager;
        }
        public void HandlePayload(IResponseData payload)
        {
            Response saveResponse = payload as Response;
            // A response of another type, or one without data, is ignored.
            if (saveResponse != null && saveResponse.data != null)
            {
                // The model is serialized back to JSON because LoadJsonData takes a string, and it
                // is saved locally at once.
                _playerDataManager.LoadJsonData(Newtonsoft.Json.JsonConvert.SerializeObject(saveResponse.data));
                _playerDataManager.SaveToLocal();

                BasePlayerModel basePlayerModel = _playerDataManager.GetBasePlayerModel();
                // Reads the id, name and email from the model just loaded.
                BaseManager<HelpshiftManager>.Instance.SetUserData(basePlayerModel.PlayerID, basePlayerModel.FacebookName, basePlayerModel.email);
            }
        }
    }
}

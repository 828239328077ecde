/*
 * Defines the users endpoint's request, which wraps a UserData, and its response with account
 * state and an access token. The handler stores the returned id and token on the current player
 * model, saves locally, and then marks the user valid on NetworkManager.
 */
using System.Collections.Generic;

using Quavinix;

//  UsersEndpoint
public class UserEndpoint
{
    public UserEndpoint() { }

    #region Request
    public class Request
    {
        public UserData UserData = new UserData();
    }
    #endregion

    #region Response
    public class Response : GenericResponse
    {
        public bool enabled;
        public List<string> devices;
        public List<string> skus;

        //private variables are not picked up by the json parser
        public string created = string.Empty;
        private HugoPlayerModel data;
        public string token = string.Empty;

        public override string ToString()
        {
            string result = base.ToString();
            return string.Format("{0}, active: {1}, created: {2}, token: {3}",
            result,
            this.enabled,
            this.created,
            this.token);
        }
    }
    #endregion

    public class PayloadHandler : IEndpointPayloadHandler
    {
        private NetworkManager _networkManager;
        private PlayerDataManager _playerDataManager;

        public PayloadHandler(NetworkManager argNetworkManager, PlayerDataManager argPlayerDataManager)
        {
            _networkManager = argNetworkManager;
            _playerDataManager = argPlayerDataManager;
        }

        public void HandlePayload(IResponseData payload)
        {
            UserEndpoint.Response userPayload = payload as UserEndpoint.Response;
            // id is inherited, not declared in Response, and is stored as a string.
            _playerDataManager.GetBasePlayerModel().PlayerID = userPayload.id.ToString();
            _playerDataManager.GetBasePlayerModel().SetQuavinixAccessToken(userPayload.token);
            // Saved before ValidUser is set, so listeners find the id and token already stored.
            _playerDataManager.SaveToLocal();

            NetworkManager.ValidUser.SetValue(true);
        }
    }
}

/*
 * Wraps the game's REST traffic and session state in a singleton manager. Initialize must run
 * first: it registers payload handlers with DataManager under response keys, loads the endpoint
 * map from app config, and starts two cyclic actions, one that refreshes the session token and one
 * that retries a session while offline. Every request goes through the static GET, POST, PUT or
 * DELETE helpers into CreateRestTask. That method adds the API key, the content type and a bearer
 * token chosen by APITokenType, then starts a RESTTask; when a required token is empty it instead
 * completes the caller with a cancelled task. Static toggles hold connection, user and session
 * state shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Quavinix;
using UnityEngine;
using UnityEngine.Networking;

namespace Quavinix
{
    public class NetworkManager : BaseManager<NetworkManager>
    {
        /// <summary>
        /// Shared connection state. In this class only OnConnectionEstablished sets it.
        /// RequestSession, RequestUserData and PlayerDataManager.SaveData read it to choose between
        /// the network path and the offline path.
        /// </summary>
        public static BoolToggle InternetConnected = new BoolToggle(false);
        public static BoolToggle ValidUser = new BoolToggle(false);
        public static BoolToggle SessionValid = new BoolToggle(false);
        /// <summary>
        /// Combines InternetConnected and SessionValid into one toggle; neither field is
        /// reassigned, so it keeps tracking those same two instances.
        /// </summary>
        public static AndToggle Online = new AndToggle(InternetConnected, SessionValid);

        private const float SESSION_EXPIRATION_TIMER_SECONDS = 1800f;
        /// <summary>
        /// The refresh period is 60 seconds shorter than the 1800-second session lifetime, so
        /// RefreshSessionToken asks for a new session before the old one lapses.
        /// </summary>
        private const float SESSION_REFRESH_TIMER_SECONDS = 1740f;

        /// <summary>
        /// ErrorPayloadHandler matches these with Contains, so any error code that merely includes
        /// one of these strings also triggers its handling.
        /// </summary>
        private const string EXPIRED_TOKEN_CODE = "EXPIRED_TOKEN";
        private const string DEPRECATED_API_CODE = "DEPRECATED_API_KEY";

        private static string _apiKeyName = "X-API-KEY";
        private static string _authTokenKeyName = "Authorization";
        private static string _bearerString = "Bearer ";
        private static string _contentTypeKey = "Content-Type";
        private static string _contentType = "application/json";

        public enum APITokenType
        {
            No_Token_Required,
            User_Token,
            Session_Token,
            Facebook_Token
        }

        public enum SessionType
        {
            None,
            Online,
            Offline
        }

        /// <summary>
        /// Period of the session-retry cycle and the reconnection cycle. The value is read when
        /// each cycle is created, so changing it later does not retime cycles already running.
        /// </summary>
        public float ReconnectDelaySeconds = 30f;
        /// <summary>
        /// Set when the server reports a deprecated API key; nothing in this class clears it.
        /// </summary>
        public bool DeprecatedAPI = false;

        /// <summary>
        /// Static, so every caller shares the offline/online session state. StartOfflineSession
        /// sets it to Offline, and CheckAndReattemptSession only acts while it is Offline.
        /// </summary>
        [HideInInspector]
        public static SessionType Session = SessionType.None;

        private UpdateableAction _reconnectAction;
        private string SessionToken = string.Empty;
        /// <summary>
        /// Starts 1800 seconds in the past, so the first expired-token error passes the 10-second
        /// throttle in ErrorPayloadHandler at once.
        /// </summary>
        private DateTime LastExpiredSessionRefreshTimestamp = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(SESSION_EXPIRATION_TIMER_SECONDS));

        /// <summary>
        /// Null until CustomInitialize runs, so every endpoint lookup in this class requires
        /// Initialize to have been called first.
        /// </summary>
        [HideInInspector]
        public static NetworkEndpointsModel NetworkEndpoints;

        private SessionEndpointModel.PayloadHandler SessionPayloadHandler;
        private UserEndpoint.PayloadHandler UserPayloadHandler;
        private GiftsEndpointModel.GiftPayloadHandler GiftListPayloadHandler;
        private GiftsEndpointModel.RequestPayloadHandler RequestsPayloadHandler;
        private FriendsEndpointModel.PayloadHandler FriendsPayloadHandler;

        private UpdateableAction SessionRefreshCyclicAction;
        private UpdateableAction SessionReattemptCyclicAction;

        public ServerTimeEstimator ServerTimeEstimator;

        /// <summary>
        /// Runs CustomInitialize on the singleton instance; subclasses can override that method to
        /// extend setup.
        /// </summary>
        public static void Initialize()
        {
            BaseManager<NetworkManager>.Instance.CustomInitialize();
        }

        protected virtual void CustomInitialize()
        {
            ServerTimeEstimator = new ServerTimeEstimator();

            SessionPayloadHandler = new SessionEndpointModel.PayloadHandler(this);
            UserPayloadHandler = new UserEndpoint.PayloadHandler(this, BaseManager<PlayerDataManager>.Instance);
            GiftListPayloadHandler = new GiftsEndpointModel.GiftPayloadHandler();
            RequestsPayloadHandler = new GiftsEndpointModel.RequestPayloadHandler();
            FriendsPayloadHandler = new FriendsEndpointModel.PayloadHandler();

            // Handlers are keyed by the payload name in server responses. The error handler is a
            // method on this instance; the others are the objects built just above.
            DataManager.RegisterRawDataHandler("error", ErrorPayloadHandler);
            DataManager.RegisterRawDataHandler("auth.user", UserPayloadHandler);
            DataManager.RegisterRawDataHandler("auth.session", SessionPayloadHandler);

            DataManager.RegisterRawDataHandler("match.giftList", GiftListPayloadHandler);
            DataManager.RegisterRawDataHandler("match.requestList", RequestsPayloadHandler);
            DataManager.RegisterRawDataHandler("match.friendList", FriendsPayloadHandler);

            // The endpoint map starts from the default mapping in the app config.
            NetworkEndpoints = new NetworkEndpointsModel();
            NetworkEndpoints.EndpointMap = DataManager.AppConfigModel.DefaultEndpointMapping;

            // Both cycles start as soon as Initialize runs. Their callbacks check ValidUser, so
            // they send nothing before a user exists.
            SessionRefreshCyclicAction = Updater.ExecuteCyclicUntilRemoved(RefreshSessionToken, SESSION_REFRESH_TIMER_SECONDS);
            SessionReattemptCyclicAction = Updater.ExecuteCyclicUntilRemoved(CheckAndReattemptSession, ReconnectDelaySeconds);
        }

        /// <summary>
        /// Each request starts from a fresh list carrying the API key from DataManager and a JSON
        /// content type; CreateRestTask then adds the Authorization header to it.
        /// </summary>
        private List<RESTRequestHeader> BuildBaseRequestHeader()
        {
            return new List<RESTRequestHeader>
            {
                new RESTRequestHeader(_apiKeyName, DataManager.AuthorizationToken),
                new RESTRequestHeader(_contentTypeKey, _contentType)
            };
        }

        protected override void CustomDispose()
        {
        }

        private void TestInternetConnection()
        {
            // This GET will update the connection state.
            EstablishConnection(OnConnectionEstablished);
        }

        /// <summary>
        /// Probes the status endpoint with no token and zero reattempts, so a single failed call
        /// goes straight to onComplete.
        /// </summary>
        public void EstablishConnection(Action<ITask> onComplete)
        {
            GET<GenericResponse>(NetworkEndpoints.Status(), APITokenType.No_Token_Required, 0, onComplete);
        }

        /// <summary>
        /// Registers a new user by POSTing the serialized profile and device data without a token.
        /// </summary>
        public void CreateUser(int argNumReattempts, Action<ITask> onComplete)
        {
            UserEndpoint.Request request = CreateUserRequest();

            var userData = JsonConvert.SerializeObject(request.UserData);
            POST<UserEndpoint.Response>(NetworkEndpoints.Users(), APITokenType.No_Token_Required, userData, argNumReattempts, onComplete);
        }

        /// <summary>
        /// Sends the same profile JSON as CreateUser, but as a PUT to the current-user endpoint,
        /// authorised with the user token.
        /// </summary>
        public void UpdateUser(Action<ITask> onComplete)
        {
            UserEndpoint.Request request = CreateUserRequest();
            var userData = JsonConvert.SerializeObject(request.UserData);

            PUT<UserEndpoint.Response>(NetworkEndpoints.UsersMe(), APITokenType.User_Token, userData, 0, onComplete);
        }

        /// <summary>
        /// Fills one device entry from SystemInfo and the profile fields from PlayerDataManager's
        /// current model. That model must be set, or reading its properties throws.
        /// </summary>
        private UserEndpoint.Request CreateUserRequest()
        {
            UserEndpoint.Request request = new UserEndpoint.Request();

            UserData data = new UserData();
            DeviceData device = new DeviceData();

            device.platform = HugoAnalyticsHelper.GetPlatformStringForAnalytics();
            device.id = SystemInfo.deviceUniqueIdentifier;
            device.model = SystemInfo.deviceModel;
            device.os = SystemInfo.operatingSystem;
            device.ip_address = Network.player.ipAddress;
            device.language = UnityEngine.Application.systemLanguage.ToString().ToLower();
            data.name = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().FacebookName;
            data.email = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().email;
            data.facebookId = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().FacebookID;
            data.devices = new DeviceData[] { device };
            request.UserData = data;

            return request;
        }

        /// <summary>
        /// When online, POSTs device data with the user token to open a session. When offline,
        /// switches to an offline session and calls onComplete with a null task, so callbacks must
        /// accept null.
        /// </summary>
        public void RequestSession(int argNumReattempts, Action<ITask> onComplete)
        {
            if (InternetConnected)
            {
                var deviceData = new SessionEndpointModel.Request
                {
                    device =
                    {
                        platform = HugoAnalyticsHelper.GetPlatformStringForAnalytics(),
                        id = SystemInfo.deviceUniqueIdentifier,
                        model = SystemInfo.deviceModel,
                        os = SystemInfo.operatingSystem,
                        ip_address = Network.player.ipAddress,
                        country_code = string.Empty, // leave blank
                        time_zone = string.Empty, // leave blank
                    }
                };

                // Only the nested device object is serialized, not the request wrapper around it.
                var body = JsonConvert.SerializeObject(deviceData.device);

                POST<SessionEndpointModel.Response>(NetworkEndpoints.Session(), APITokenType.User_Token, body, argNumReattempts, onComplete);
            }
            else
            {
                StartOfflineSession();
                if (onComplete != null)
                {
                    onComplete(null);
                }
            }
        }

        /// <summary>
        /// Cyclic callback run every ReconnectDelaySeconds. It posts a new session request only
        /// while a valid user is in an offline session, and sends the result to OnSessionRefresh.
        /// </summary>
        public void CheckAndReattemptSession()
        {
            if (ValidUser && Session == SessionType.Offline)
            {
                var deviceData = new SessionEndpointModel.Request
                {
                    device =
                    {
                        platform = HugoAnalyticsHelper.GetPlatformStringForAnalytics(),
                        id = SystemInfo.deviceUniqueIdentifier,
                        model = SystemInfo.deviceModel,
                        os = SystemInfo.operatingSystem,
                        ip_address = Network.player.ipAddress,
                        country_code = string.Empty, // leave blank
                        time_zone = string.Empty, // leave blank
                    }
                };

                var body = JsonConvert.SerializeObject(deviceData.device);

                POST<SessionEndpointModel.Response>(NetworkEndpoints.Session(), APITokenType.User_Token, body, 0, OnSessionRefresh);
            }
        }

        /// <summary>
        /// Without a connection it logs and hands onComplete a cancelled task named RESTFailed,
        /// unlike RequestSession, which passes null.
        /// </summary>
        public void RequestUserData(Action<ITask> onComplete)
        {
            if (InternetConnected)
            {
                GET<UserDataEndpoint.Response>(NetworkEndpoints.UserData(), APITokenType.Session_Token, 0, onComplete);
            }
            else
            {
                Log.Show(Log.NETWORK_MANAGER_CHANNEL, "Failed to update user data, internet connection was unavailable", null);
                var failedTask = new Task("RESTFailed", true);
                failedTask.FinishedEvent += onComplete;
                failedTask.Cancel();
            }
        }

        /// <summary>
        /// Virtual, so subclasses can extend it; LogOfflineSession is the hook for recording the
        /// switch to offline.
        /// </summary>
        public virtual void StartOfflineSession()
        {
            Session = SessionType.Offline;
            LogOfflineSession();
        }

        protected virtual void LogOfflineSession()
        {
        }

        /// <summary>
        /// After a toggle change, starts a new StartSessionTask whenever SessionValid reads false.
        /// </summary>
        private void OnSessionChanged(Toggle toggle)
        {
            if (!SessionValid)
            {
                StartSessionTask startSessionTask = new StartSessionTask("SessionTask");
                startSessionTask.Start();
            }
        }

        /// <summary>
        /// Repeats TestInternetConnection every ReconnectDelaySeconds; each run issues a status
        /// GET, and a successful GET sets InternetConnected.
        /// </summary>
        private void StartReconnectionCycle()
        {
            _reconnectAction = Updater.ExecuteCyclicUntilRemoved(TestInternetConnection, ReconnectDelaySeconds);
            _reconnectAction.Rush();
        }

        /// <summary>
        /// Cyclic callback run every 1740 seconds; it does nothing until ValidUser is true.
        /// </summary>
        private void RefreshSessionToken()
        {
            if(ValidUser)
            {
                RequestSession(0, OnSessionRefresh);
            }
        }

        private void OnSessionRefresh(ITask task)
        {
        }

        protected void OnSessionStarted(BaseSessionModel session)
        {
        }

        /// <summary>
        /// Only success changes state: InternetConnected becomes true. A failure is logged and
        /// leaves the flag as it was.
        /// </summary>
        private void OnConnectionEstablished(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                InternetConnected.SetValue(true);
            }
            else
            {
                Log.Show(Log.NETWORK_MANAGER_CHANNEL, "Connection Timeout", null);
            }
        }

        public void UpdateNetworkEndpoints(Dictionary<string, string> argNewEndpoints)
        {
        }

        public void FireSessionStarted(BaseSessionModel argSessionModel)
        {
            OnSessionStarted(argSessionModel);
        }

        /// <summary>
        /// Edits the header list in place. The first Authorization header found gets the new bearer
        /// value; if there is none, one is appended. This method therefore never adds a second
        /// Authorization header.
        /// </summary>
        public void UpdateAPIAuthToken(string argNewToken, List<RESTRequestHeader> argRequestHeaders)
        {
            bool authTokenFound = false;
            foreach (RESTRequestHeader currHeader in argRequestHeaders)
            {
                if (currHeader.Name == _authTokenKeyName)
                {
                    currHeader.Value = _bearerString + argNewToken;
                    authTokenFound = true;
                    break;
                }
            }

            if (!authTokenFound)
            {
                argRequestHeaders.Add(new RESTRequestHeader(_authTokenKeyName, _bearerString + argNewToken));
            }
        }

        #region api payload handlers

        /// <summary>
        /// Expects the payload to be a ResponseError with a non-null code.
        /// </summary>
        private void ErrorPayloadHandler(IResponseData payload)
        {
            var errorPayload = payload as ResponseError;
            Debug.LogError(string.Format("{0}: {1}", errorPayload.code, errorPayload.message));

            // If the client receives an error saying the session is expired when it shouldn't be, try requesting a new session
            if (errorPayload.code.Contains(EXPIRED_TOKEN_CODE))
            {
                // Throttle allowing at most one session request per 10 seconds. For example,
                // errors at 0 s and 4 s trigger only the first request, and another error at 12 s
                // triggers a second.
                if ((DateTime.UtcNow - LastExpiredSessionRefreshTimestamp).TotalSeconds > 10)
                {
                    LastExpiredSessionRefreshTimestamp = DateTime.UtcNow;
                    RequestSession(0, OnSessionRefresh);
                }
            }
            else if (errorPayload.code.Contains(DEPRECATED_API_CODE))
            {
                // Flags the client, then loads the update dialog before showing it as a forced
                // update with the server's message.
                DeprecatedAPI = true;
                BaseManager<UIDialogManager>.Instance.LoadDialog("ClientUpdateDialog");
                UIDialogManager.ShowDialog("ClientUpdateDialog", ClientUpdateDialog.DialogType.ForceUpdate, errorPayload.message, 1000);
            }
        }

        #endregion

        /// <summary>
        /// All four static verbs route to the singleton instance; GET and DELETE send no body.
        /// </summary>
        public static void GET<T>(string endpoint, APITokenType argToken, int numReattempts, Action<ITask> onComplete = null) where T : GenericResponse
        {
            BaseManager<NetworkManager>.Instance.CreateRestTask<T>(argToken, RESTRequestType.GET, endpoint, null, numReattempts, onComplete);
        }

        public static void POST<T>(string endpoint, APITokenType argToken, string dataBlob, int numReattempts, Action<ITask> onComplete = null) where T : GenericResponse
        {
            BaseManager<NetworkManager>.Instance.CreateRestTask<T>(argToken, RESTRequestType.POST, endpoint, dataBlob, numReattempts, onComplete);
        }

        public static void PUT<T>(string endpoint, APITokenType argToken, string dataBlob, int numReattempts, Action<ITask> onComplete = null) where T : GenericResponse
        {
            BaseManager<NetworkManager>.Instance.CreateRestTask<T>(argToken, RESTRequestType.PUT, endpoint, dataBlob, numReattempts, onComplete);
        }

        public static void DELETE<T>(string endpoint, APITokenType argToken, int numReattempts, Action<ITask> onComplete = null) where T : GenericResponse
        {
            BaseManager<NetworkManager>.Instance.CreateRestTask<T>(argToken, RESTRequestType.DELETE, endpoint, null, numReattempts, onComplete);
        }

        /// <summary>
        /// UpdateAPIAuthToken runs for every token type. With No_Token_Required the token is empty,
        /// so the header carries only the bearer prefix.
        /// </summary>
        private void CreateRestTask<T>(APITokenType argTokenType, RESTRequestType type, string endpoint, string dataBlob, int argReattempts, Action<ITask> onComplete) where T : GenericResponse
        {
            var headers = BuildBaseRequestHeader();
            var token = GetAPITokenByType(argTokenType);

            UpdateAPIAuthToken(token, headers);

            // A request goes out only when a token was found or none is needed. For example,
            // Session_Token before SetSessionToken has been called yields an empty token and takes
            // the failure branch.
            if (!string.IsNullOrEmpty(token) || argTokenType == APITokenType.No_Token_Required)
            {
                Log.Show(Log.NETWORK_MANAGER_CHANNEL, type.ToString() + " REQUEST: " + endpoint + ": " + dataBlob);
                var connRestTask = new RESTTask<T>("NetworkManager " + type.ToString(), type, endpoint, headers, dataBlob, argReattempts);
                // onComplete is subscribed before Start, so the caller is attached before the task
                // begins running.
                connRestTask.FinishedEvent += onComplete;
                connRestTask.Start();
            }
            else
            {
                // The caller still receives a callback, from a task created and cancelled on the
                // spot; it is subscribed before Cancel is called.
                var failedTask = new Task("RESTFailed", true);
                failedTask.FinishedEvent += onComplete;
                failedTask.Cancel();
                Log.Error(Log.NETWORK_MANAGER_CHANNEL, "Attempted to make a REST request without a required api token: " + endpoint + " expected token type: " + argTokenType, null);
            }
        }

        /// <summary>
        /// No_Token_Required falls through to an empty string, as does any other value not matched
        /// below.
        /// </summary>
        private string GetAPITokenByType(APITokenType argType)
        {
            var token = string.Empty;

            if (argType == APITokenType.User_Token)
            {
                var playerModel = Quavinix.PlayerDataManager.PlayerModel;
                token = playerModel.GetAppropriateUserTokenForQuavinixServerCalls();
            }
            else if (argType == APITokenType.Session_Token)
            {
                token = SessionToken;
            }
            else if (argType == APITokenType.Facebook_Token)
            {
                token = BaseManager<FacebookManager>.Instance.AccessToken;
            }

            return token;
        }

        /// <summary>
        /// Source of the Session_Token header. Until it is set, session-token requests fail in
        /// CreateRestTask.
        /// </summary>
        public void SetSessionToken(string argSessionToken)
        {
            SessionToken = argSessionToken;
        }


    }
}

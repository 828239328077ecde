/*
 * Defines the session endpoint's request and response shapes and the handler that applies a
 * session response. The handler normalizes the raw player and store data and stores the session
 * token. It then migrates the server's player model and compares it with the local one; on a
 * critical mismatch it overwrites local data or raises OnDataConflictDetected, depending on
 * whether the intro step was seen. Finally it refreshes gifts and requests, marks the session
 * valid and online, raises OnAnyUserSessionStarted, which ServerTimeEstimator uses as its time
 * anchor, and then tells the network manager the session started.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using UnityEngine;

using Quavinix;

public class SessionEndpointModel
{

    public SessionEndpointModel() { }

    // Analytics
    public static event System.Action<SessionEndpointModel.Response> OnAnyUserSessionStarted;

    //  Determines whether or not there is critical data missing from the server that could cause an even trade in value
    //  for the client.
    public static bool IsCriticalDataDifferent(HugoPlayerModel argClientModel, HugoPlayerModel argServerModel)
    {
        // With either model missing no conflict is reported, so the handler neither overwrites nor
        // raises a conflict.
        if (argClientModel == null || argServerModel == null)
        {
            return false;
        }

        // Critical means the completed board count or the coin or crystal totals differ; other
        // fields may differ without a conflict.
        return (argClientModel.CompletedBoards.Count != argServerModel.CompletedBoards.Count) ||
        (argClientModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins) != argServerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins)) ||
        (argClientModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals) != argServerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals));
    }

    #region Request
    public class Request
    {
        /// <summary>
        /// Each request starts with a new DeviceData whose strings are empty.
        /// </summary>
        public DeviceData device = new DeviceData();
    }
    #endregion

    #region Response
    public class SessionManifestModel
    {
        public string bundleId = string.Empty;
        public string remotePath = string.Empty;

        public string platform = string.Empty;

        public string hash = string.Empty;
        public string expires = string.Empty;
        public int stackPriority;
        public bool isRequiredForAppStart;
        public bool isScene;
    }

    public class SessionResponseUserModel
    {
        public int id = -1;
        public bool enabled;
        public string created = string.Empty;
        public string updated = string.Empty;
        public string[] devices = { };
        public string[] skus = { };
        public string lastActive = string.Empty;
    }
    public class Response : GenericResponse
    {
        public string token = string.Empty;
        /// <summary>
        /// This is the timestamp ServerTimeEstimator parses as the server's session start.
        /// </summary>
        public string created = string.Empty;
        public string expires = string.Empty;
        public Dictionary<string, object> device = new Dictionary<string, object>();
        public SessionResponseUserModel user;
        public GameDataResponse playerData;
        public StoreResponse store;

        public GiftsEndpointModel.GiftResponseModel[] gifts;
        public GiftsEndpointModel.GiftResponseModel[] requests;
        public SessionManifestModel[] manifests;

        public override string ToString()
        {
            string result = base.ToString();

            return string.Format("{0}, id: {1}, token: {2}, created: {3}, expires: {4}"
            , result
            , this.user.id
            , this.token
            , this.created
            , this.expires);
        }
    }
    #endregion

    public class PayloadHandler : IEndpointPayloadHandler
    {
        private NetworkManager networkManager;
        public PayloadHandler(NetworkManager argNetworkManager)
        {
            networkManager = argNetworkManager;
        }

        /// <summary>
        /// Raised with the local model first and the migrated server model second.
        /// </summary>
        public static event Action<BasePlayerModel, BasePlayerModel> OnDataConflictDetected;
        public void HandlePayload(IResponseData payload)
        {
            SessionEndpointModel.Response sessionPayload = payload as SessionEndpointModel.Response;

            // Normalize Local and Server Data to version
            DataManager.ProcessRawData(sessionPayload.playerData);
            // Both raw blocks are processed before anything reads playerData.data.
            DataManager.ProcessRawData(sessionPayload.store);

            networkManager.SetSessionToken(sessionPayload.token);

            // Check for Data Loss Issues on Local, Targeted against what we have secure.
            if (sessionPayload.playerData != null && sessionPayload.playerData.data != null)
            {
                // Make necessary changes to upgrade
                BasePlayerModel clientModel = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel();
                HugoPlayerModel serverModel = sessionPayload.playerData.data;

                // Migration runs on the server model before the comparison, so the check sees
                // migrated data; the ref lets migration replace the instance.
                BaseManager<HugoSaveDataMigrationManager>.Instance.MigratePlayerData(ref serverModel);

                // clientModel is cast with as; if it is not a HugoPlayerModel the cast yields null
                // and no conflict is reported.
                if (IsCriticalDataDifferent(clientModel as HugoPlayerModel, serverModel))
                {
                    // Until the local funnel data holds the intro click entry, the server model
                    // replaces local data and is saved; after that, OnDataConflictDetected
                    // subscribers decide.
                    bool hasPreviouslySeenIntro = (clientModel as HugoPlayerModel).FunnelAnalyticsSeen.ContainsKey("00600_intro_click");
                    if (hasPreviouslySeenIntro == false)
                    {
                        BaseManager<PlayerDataManager>.Instance.OverwritePlayerModel(serverModel);
                        BaseManager<PlayerDataManager>.Instance.SaveData(false);
                    }
                    else
                    {
                        OnDataConflictDetected(clientModel, serverModel);
                    }
                }
                // Runs whenever server player data was present, whichever branch was taken.
                clientModel.PlayerID = sessionPayload.user.id.ToString();
            }

            // Process Session Specific bits
            BaseManager<GiftingManager>.Instance.Refresh(sessionPayload.gifts, sessionPayload.requests);

            // Session flags are set before the events fire, so handlers already see a valid online
            // session.
            NetworkManager.SessionValid.SetValue(true);
            NetworkManager.Session = NetworkManager.SessionType.Online;

            if (OnAnyUserSessionStarted != null)
            {
                OnAnyUserSessionStarted(sessionPayload);
            }

            // Runs last, after the time estimator has received its anchor through the static
            // event.
            networkManager.FireSessionStarted(null);
        }
    }
}

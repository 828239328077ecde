/*
 * Holds the server-supplied map from endpoint keys to endpoint strings, plus the base session
 * message carrying the player, manifest and endpoint map. Each accessor looks up one fixed key
 * through GetKeySafe. A null map or missing key yields an empty string, so callers check for empty
 * instead of handling an exception. The generic session message adds typed views of the base
 * player and manifest.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Quavinix
{
    [Serializable]
    public class NetworkEndpointsModel
    {
        private const string ENDPOINT_KEY_STATUS = "StatusEndpoint";
        private const string ENDPOINT_KEY_USERS = "UsersEndpoint";
        private const string ENDPOINT_KEY_USERS_ME = "UsersMeEndpoint";
        private const string ENDPOINT_KEY_SESSION = "SessionEndpoint";
        private const string ENDPOINT_KEY_EVENTS = "EventsEndpoint";
        private const string ENDPOINT_KEY_USER_DATA = "UserDataEndpoint";
        private const string ENDPOINT_KEY_GIFTS = "GiftsEndpoint";
        private const string ENDPOINT_KEY_REQUESTS = "RequestsEndpoint";
        private const string ENDPOINT_KEY_FRIENDS = "FriendsEndpoint";

        /// <summary>
        /// Filled from serialized data; its keys must match the constants above exactly, e.g.
        /// "SessionEndpoint", or the accessor returns empty.
        /// </summary>
        public Dictionary<string, string> EndpointMap = new Dictionary<string, string>();

        public string Status()
        {
            return GetKeySafe(ENDPOINT_KEY_STATUS);
        }

        public string Users()
        {
            return GetKeySafe(ENDPOINT_KEY_USERS);
        }

        public string UsersMe()
        {
            return GetKeySafe(ENDPOINT_KEY_USERS_ME);
        }

        public string Session()
        {
            return GetKeySafe(ENDPOINT_KEY_SESSION);
        }

        public string Events()
        {
            return GetKeySafe(ENDPOINT_KEY_EVENTS);
        }

        public string UserData()
        {
            return GetKeySafe(ENDPOINT_KEY_USER_DATA, string.Empty);
        }

        public string Gifts()
        {
            return GetKeySafe(ENDPOINT_KEY_GIFTS, string.Empty);
        }

        public string Requests()
        {
            return GetKeySafe(ENDPOINT_KEY_REQUESTS, string.Empty);
        }

        public string Friends()
        {
            return GetKeySafe(ENDPOINT_KEY_FRIENDS, string.Empty);
        }

        /// <summary>
        /// Returns defaultVal when the map is null or lacks the key; a key present with a null
        /// value returns null.
        /// </summary>
        private string GetKeySafe(string key, string defaultVal)
        {
            string result = defaultVal;
            if (EndpointMap != null && EndpointMap.ContainsKey(key))
            {
                result = EndpointMap[key];
            }

            return result;
        }

        /// <summary>
        /// Supplies an empty default, the same value the two-argument calls pass, so all nine
        /// accessors return empty when unset.
        /// </summary>
        private string GetKeySafe(string key)
        {
            return GetKeySafe(key, string.Empty);
        }

    }

    [Serializable]
    public class BaseSessionModel
    {
        public BasePlayerModel BasePlayer;
        public BaseManifestModel BaseMainfest;
        public NetworkEndpointsModel Endpoints;
    }

    [Serializable]
    public class NetworkSessionMessage<TPlayer, TCampaign, TManifest> : BaseSessionModel
    where TPlayer : BasePlayerModel
    where TCampaign : BaseCampaignModel
    where TManifest : BaseManifestModel
    {
        /// <summary>
        /// Uses as, so it returns null instead of throwing when BasePlayer is null or of another
        /// type; Mainfest behaves the same for the manifest.
        /// </summary>
        public TPlayer Player => BasePlayer as TPlayer;
        public TManifest Mainfest => BaseMainfest as TManifest;
    }
}

/*
 * Holds the save-data fields shared by all games: ids, settings flags, save markers and touchpoint
 * tracking. Newtonsoft serializes the public fields, and the JsonProperty attribute adds the
 * private access token. The toggles only flip flags in memory; the data is written only when
 * something calls SaveToLocal, which hands off to PlayerDataManager.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavinix
{
    /// <summary>
    /// The part of the player's save data every Quavinix game shares: identity, tokens and settings.
    /// </summary>
    [Serializable]
    public class BasePlayerModel
    {
        public string PlayerID = string.Empty;
        public string FacebookID = string.Empty;
        public string FacebookName = string.Empty;
        public string email = string.Empty;

        public bool NotifsEnabled = true;
        public bool MusicEnabled = true;
        public bool SFXEnabled = true;
        public bool CinematicsEnabled = true;

        public string ClientSaveDataVersion = string.Empty;
        public DateTime lastClientSaveTimestamp;
        /// <summary>
        /// Starts at -1 until a session time is stored.
        /// </summary>
        public double LastSessionLoggedTimestamp = -1;

        public Dictionary<string, TouchpointTrackingModel> campaignTouchpointTracker = new Dictionary<string, TouchpointTrackingModel>();

        /// <summary>
        /// The token is private, but this attribute keeps it in the saved JSON; code reads and
        /// writes it through the getter and setter.
        /// </summary>
        [JsonProperty]
        private string quavinixAccessToken = string.Empty;

        public string GetQuavinixAccessToken()
        {
            return quavinixAccessToken;
        }

        public void SetQuavinixAccessToken(string token)
        {
            quavinixAccessToken = token;
        }

        /// The token the Quavinix server knows this user by: the access token handed out when the user was created.
        public string GetAppropriateUserTokenForQuavinixServerCalls()
        {
            // Returns the stored access token, or empty if none has been set.
            return GetQuavinixAccessToken();
        }

        public void ToggleNotifsEnabled()
        {
            NotifsEnabled = !NotifsEnabled;
        }

        public void ToggleMusicEnabled()
        {
            MusicEnabled = !MusicEnabled;
        }

        public void ToggleSFXEnabled()
        {
            SFXEnabled = !SFXEnabled;
        }

        public void ToggleCinematicsEnabled()
        {
            CinematicsEnabled = !CinematicsEnabled;
        }

        /// <summary>
        /// Virtual, so a game's player model can save differently; the toggles above do not call
        /// it.
        /// </summary>
        public virtual void SaveToLocal()
        {
            BaseManager<PlayerDataManager>.Instance.SaveToLocal();
        }
    }
}

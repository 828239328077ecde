using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// The game's Facebook manager. The Facebook SDK it wraps is not part of this build, so it answers as a device
    /// with no Facebook account: never logged in, no access token, no friends and no app requests. It logs what it is asked.
    /// </summary>
    public class FacebookManager : BaseManager<FacebookManager>
    {
        public class FriendData
        {
            public string _userID = string.Empty;
            public Sprite _picture;
        }

        public class AppRequestData
        {
            public string _requestID = string.Empty;
            public string _messageString = string.Empty;
            public string _friendID = string.Empty;
        }

        public BoolToggle IsLoggedIn = new BoolToggle(false);
        public string AccessToken = string.Empty;
        public List<FriendData> UserFriends = new List<FriendData>();

        public void Initialize()
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Facebook] no Facebook SDK: running without a Facebook account");
        }

        public void LogIn(Action<bool> onComplete)
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Facebook] LogIn: no Facebook account on this device");
            onComplete(false);
        }

        public void LogOut()
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Facebook] LogOut");
            IsLoggedIn.SetValue(false);
            AccessToken = string.Empty;
        }

        public void AcceptGift(string requestId, Action<string> onComplete)
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Facebook] AcceptGift " + requestId + ": no such app request");
        }

        public void InviteFriends(Action<bool> onComplete)
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, "[Facebook] InviteFriends: not logged in");
            if (onComplete != null)
            {
                onComplete(false);
            }
        }

        public void LogPurchaseEvent(float price, string currency, Dictionary<string, object> parameters)
        {
            Log.Show(Log.QUAVINIX_APP_CHANNEL, string.Format("[Facebook] LogPurchaseEvent {0} {1}", price, currency));
        }
    }
}

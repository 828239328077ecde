// Stand-in for the AppsFlyer Unity plugin (global class AppsFlyer): logs what it is asked; nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("[AppsFlyer] setAppsFlyerKey: " + key);
    }

    public static void setAppID(string appleAppId)
    {
        Debug.Log("[AppsFlyer] setAppID: " + appleAppId);
    }

    public static void init(string devKey, string callbackObject)
    {
        Debug.Log("[AppsFlyer] init: " + devKey + ", callbacks to " + callbackObject);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string values = eventValues == null ? "" : string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value));
        Debug.Log("[AppsFlyer] trackRichEvent: " + eventName + " {" + values + "}");
    }
}

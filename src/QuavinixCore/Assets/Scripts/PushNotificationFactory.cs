/*
 * Always returns the Android bridge, whatever the platform.
 */
using UnityEngine;

public class PushNotificationFactory {
    
    public static IPushNotificationBridge CreateBridge() {
        return new AndroidPushNotificationBridge();
    }
}

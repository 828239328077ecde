/*
 * Implements the push bridge with a local notifications library. Scheduling sends a delayed
 * notification with the app icon, a fixed accent colour and a message icon, and returns its id for
 * Cancel. Registration does nothing and always reports as done.
 */
using Assets.SimpleAndroidNotifications;
using System;

public class AndroidPushNotificationBridge : IPushNotificationBridge {

    public AndroidPushNotificationBridge() {
    }

    public int ScheduleLocalNotification(float delayInSeconds, string title, string message) {
        return NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(delayInSeconds), title, message, new UnityEngine.Color(0, 0.6f, 1), NotificationIcon.Message);
    }
    
    public void RegisterForNotifications() {
    }

    public void CancelAllNotifications() {
        NotificationManager.CancelAll();
    }

    public void CancelNotifications(int notificationId) {
        NotificationManager.Cancel(notificationId);
    }

    public bool HasRegisteredForNotifications() {
        return true;
    }
}
